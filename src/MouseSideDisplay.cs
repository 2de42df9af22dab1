/*
 * Keeps one scene-wide icon that follows the cursor while a craft material is held, and drops it
 * on cancel input or when UI panels change. ShowSideDisplay sets the player model's
 * IsRightClickCraft flag and activates the icon. Hiding deactivates the object, and OnDisable then
 * clears the flag. Every cancel path also clears the craft system's material by passing null.
 */
using QFramework;
using UnityEngine;
using UnityEngine.UI;


public class MouseSideDisplay : MonoBehaviour, IController
{
    public Image SideDisplayImage;
    public static MouseSideDisplay instance;

    PlayerModel _PlayerModel;
    CraftSystem _CraftSystem;

    private void Awake()
    {
        // A second instance destroys itself so the first stays the static instance; the survivor
        // starts hidden.
        if(instance != null)
        {
            Destroy(gameObject);
            return;
        }

        instance = this;
        gameObject.SetActive(false);
        _PlayerModel = this.GetModel<PlayerModel>();
        _CraftSystem = this.GetSystem<CraftSystem>();
    }

    public void Start()
    {
        this.RegisterEvent<UIInactiveEvent>(e =>
        {
            if(instance == null)
            {
                return;
            }
            var _CraftSystem = this.GetSystem<CraftSystem>();
            _CraftSystem.ModifyCraftMaterial(null);
            HideDragDisplay();
        }).UnRegisterWhenGameObjectDestroyed(gameObject);


        this.RegisterEvent<UIActiveEvent>(e =>
        {
            
            // Only the BlackSmith panel opening cancels the held material; other panels leave the
            // display as it is.
            if (e.PanelType == UIPanelType.BlackSmith)
            {
                var _CraftSystem = this.GetSystem<CraftSystem>();
                _CraftSystem.ModifyCraftMaterial(null);
                HideDragDisplay();
            }
        }).UnRegisterWhenGameObjectDestroyed(gameObject);
    }

    public static void ShowSideDisplay(Sprite displaySprite)
    {
        if (instance == null)
        {
            return;
        }
        instance._PlayerModel.IsRightClickCraft = true;
        instance.SideDisplayImage.sprite = displaySprite;
        instance.gameObject.SetActive(true);
    }
    public void FixedUpdate()
    {
        // While a text field has focus, the icon stops following the cursor.
        if (UIInputFocusUtils.IsTextInputFocused())
        {
            return;
        }

        if (gameObject.activeSelf)
        {
            Vector3 mousePosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            mousePosition.z = 0;
            instance.transform.position = mousePosition;
        }
    }

    public void Update()
    {
        if(_CraftSystem == null)
        {
            _CraftSystem = this.GetSystem<CraftSystem>();
        }
        // Right-click without either Shift key, or Escape outside a text field, cancels. Because
        // Unity runs Update only on active objects, this check works only while the icon is shown.
        if ((Input.GetMouseButtonDown(1) && !Input.GetKey(KeyCode.LeftShift) && !Input.GetKey(KeyCode.RightShift))
            || (Input.GetKeyDown(KeyCode.Escape) && !UIInputFocusUtils.IsTextInputFocused()))
        {
            _CraftSystem.ModifyCraftMaterial(null);
            HideDragDisplay();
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
        // Only the registered instance clears the static field, so destroying a duplicate does not
        // unset it.
        if (instance == this)
        {
            instance = null;
        }
    }

    private void OnDisable()
    {
        // The null check is needed because Awake deactivates the object, which fires OnDisable,
        // before _PlayerModel is assigned.
        if(_PlayerModel!= null)
        {
            _PlayerModel.IsRightClickCraft = false;
        }
    }
    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }


}
