/*
 * A single overlay shows the sprite of whatever is being dragged, and the static Show and Hide
 * calls act on the one registered instance. The first instance to wake claims the static field,
 * and any later one destroys itself. The overlay starts hidden and hides again on a UI inactive
 * event or on Escape when no text field has focus. Each time it is disabled, it clears the drag
 * flag in its MouseData.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using QFramework;

public class DragDisplay : MonoBehaviour , IController
{
    public MouseData MouseData;
    public Image DragDisplayImage;
    public Image SkillStoneImage;
    
    public TextMeshProUGUI MidText;
    
    public Image SkillImg;
    
    public static DragDisplay instance;
    private void Awake()
    {
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        MouseData = new MouseData();
        // Because the object is deactivated here, Start and its event registration run only once
        // the overlay is first activated.
        this.gameObject.SetActive(false);
    }

    public void Start()//监听面板关闭事件
    {
         this.RegisterEvent<UIInactiveEvent>(e => {
            if (instance == null)
            {
                return;
            }
            instance.gameObject.SetActive(false);
        }).UnRegisterWhenGameObjectDestroyed(gameObject);
    }

    public static void ShowDragDisplay(Sprite displaySprite, Sprite skillStoneSprite = null,Sprite skillSprite = null, string midText = "")
    {

        if (instance == null)
        {
            return;
        }
        instance.DragDisplayImage.sprite = displaySprite;
        // The stone image is hidden whenever no stone sprite is given.
        instance.SkillStoneImage.gameObject.SetActive(skillStoneSprite != null);
        instance.SkillStoneImage.sprite = skillStoneSprite;
        // The skill sprite is replaced only when one is passed, so otherwise the previous sprite
        // stays.
        if (skillSprite != null)
        {
            instance.SkillImg.sprite = skillSprite;
        }
        instance.MidText.text = midText;
        
        instance.gameObject.SetActive(true);
    }

    public void Update()
    {
        if (UIInputFocusUtils.IsTextInputFocused())
        {
            return;
        }
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            instance.gameObject.SetActive(false);
        }
    }

    public static void HideDragDisplay()
    {
        if (instance == null)
        {
            return;
        }
        instance.gameObject.SetActive(false);
    }
    private void OnDestroy()
    {
        // Only the registered instance clears the field, so a destroyed duplicate leaves the live
        // overlay reachable.
        if (instance == this)
        {
            instance = null;
        }
    }
    
    void OnDisable()
    {
        instance.MouseData.IsDragInventoryItem = false;
    }

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }
}
