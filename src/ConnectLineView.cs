/*
 * Sets a talent-tree connecting line's sprite and transparency from how many of its end nodes are
 * active and whether talent points are available.
 */
using QFramework;
using UnityEngine.UI;
using UnityEngine;

public class ConnectLineView : MonoBehaviour
{
    public int LineID;
    public int ActiveNodeCnt;
    public Image LineImg;
    public Sprite LineActive, LineInactive, LineCanActive;
    public bool IsSpecLine = false;

    public void SetLineStatus(bool hasTP)
    {
        // Alpha goes back to full first, so dimming from an earlier inactive state does not carry
        // over.
        LineImg.ColorAlpha(1f);
        // Two active ends give the active sprite. One active end plus points gives the
        // can-activate sprite. Otherwise the line is inactive at 0.1 alpha, or 0.85 for special
        // lines.
        if (ActiveNodeCnt >= 2)
        {
           
            LineImg.sprite = LineActive;
        }
        else if (ActiveNodeCnt == 1 && hasTP)
        {
            LineImg.sprite = LineCanActive;
        }
        else
        {
            if (IsSpecLine)
            {
                LineImg.ColorAlpha(0.85f);
            }
            else
            {
                LineImg.ColorAlpha(0.1f);
            }
            
            LineImg.sprite = LineInactive;
        }
    }
}
