/*
 * Data asset for one player spec: its icons, the talent node it starts from, and its talent tree
 * view object.
 */
using UnityEngine;

public class PlayerSpecSO : ScriptableObject
{
    public PlayerSpec playerSpec;
    public Sprite SpecIcon;                 //天赋大图标
    public Sprite SpecDetail;               //天赋详细介绍图片
    public int StartNodeId;                    //从哪一个节点开始
    public GameObject SpecTalentTreeView;      //专精视科
}
