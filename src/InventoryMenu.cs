/*
 * Drives the inventory screen, which browses one category at a time with left/right input. The On*
 * button handlers pick the category, reset itemIndex to 0 and set which widgets show. Update then
 * reads the horizontal move from CustomInputModule each frame, steps itemIndex within the current
 * list and refills the image, name, description and arrows from menu text keys. In the weapons
 * category a tutorial panel per weapon can be toggled, and every other Selectable is disabled
 * while it is open. OnEnable and OnDisable reset the screen when the menu is shown or hidden.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System;

public class InventoryMenu : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so Instance returns the last InventoryMenu to wake.
    /// </summary>
    private static InventoryMenu instance;
    private enum PanelType { Consumables, Objects, Weapons, Keys }

    public Image currentImg;
    public Image leftArrow;
    public Image rightArrow;
    public Text quantity;
    public Text nameTitle;
    public Text lore;
    public GameObject tutorialButton;
    public List<GameObject> tutorialPanels;
    public List<Sprite> weapons;
    private List<Item> items;
    private List<string> keys;

    private PanelType panelType;
    /// <summary>
    /// Selectables disabled while a weapon tutorial panel is open, kept so that exactly those are
    /// enabled again later.
    /// </summary>
    private List<Selectable> deactivatedSelects;
    public static InventoryMenu Instance { get { return instance; } }

    private int itemIndex;
    /// <summary>
    /// Seconds left before another left/right step is accepted. It counts down in unscaled time, so
    /// it still runs when Time.timeScale is 0.
    /// </summary>
    private float changeItemCooldown = 0.0f;

    private void Awake()
    {
        instance = this;
        items = new List<Item>();
        keys = new List<string>();
        deactivatedSelects = new List<Selectable>();
        // Switches on every direct child so the whole layout is active; Start then hides the
        // individual widgets it manages.
        for (int i = 0; i < transform.childCount; ++i)
        {
            transform.GetChild(i).gameObject.SetActive(true);
        }
        
    }

    // Use this for initialization
    private void Start()
    {
        currentImg.gameObject.SetActive(false);
        quantity.gameObject.SetActive(false);
        leftArrow.gameObject.SetActive(false);
        rightArrow.gameObject.SetActive(false);
        nameTitle.gameObject.SetActive(false);
        tutorialButton.SetActive(false);
        lore.text = null;
        foreach (var panel in tutorialPanels)
        {
           panel.SetActive(false);
        }
        // Opens on the consumables category, which also fetches the current items.
        OnConsumables();
    }

    private void Update()
    {
        CustomInputModule inputModule = CustomInputModule.Instance;
        float horizontal = inputModule.GetRawMoveVector().x;
        // A fresh push passes through once and starts a 0.15 s window in which input is forced to
        // zero. Held right for half a second, the index steps about four times.
        if (changeItemCooldown > 0.0f)
        {
            horizontal = 0;
            changeItemCooldown -= Time.unscaledDeltaTime;

        }
        else if (Mathf.Abs(horizontal) > 0.01f)
        {
            changeItemCooldown = 0.15f;
        }
        switch (panelType)
        {
            case PanelType.Consumables:
                if (items.Count == 0)
                {
                    break;
                }

                // Steps stay inside the list: moving right needs another item after the current
                // one, and moving left needs itemIndex of at least 1.
                if (horizontal > 0 && items.Count > itemIndex + 1)
                {

                    itemIndex++;
                }
                else if (horizontal < 0 && itemIndex - 1 > -1)
                {
                    itemIndex--;
                }

                Item item = items[itemIndex];
                currentImg.sprite = item.icon;
                nameTitle.text = TextManager.Instance.GetMenuText(item.name);
                // The description key is the name key plus the _D suffix; keys and weapons use the
                // same convention.
                lore.text = TextManager.Instance.GetMenuText(item.name + "_D");
                quantity.text = item.Quantity.ToString();
                leftArrow.gameObject.SetActive(itemIndex > 0);
                rightArrow.gameObject.SetActive(itemIndex < items.Count - 1);
                break;

            case PanelType.Keys:
                if (DataManager.Keys.Count == 0)
                {
                    break;
                }

                if (horizontal > 0 && DataManager.Keys.Count > itemIndex + 1)
                {
                    itemIndex++;
                }
                else if (horizontal < 0 && itemIndex - 1 > -1)
                {
                    itemIndex--;
                }

                string key = keys[itemIndex];
                string keyName; Sprite sprite = null; string defName; string defSprite;
                // Keys containing KS fall back to the KSDEFAULT text and DefaultSKey sprite, and
                // others to KDEFAULT and DefaultKey, whenever the key has no sprite or menu text
                // of its own.
                if (key.Contains("KS"))
                {
                    defName = "KSDEFAULT";
                    defSprite = "DefaultSKey";
                }
                else
                {
                    defName = "KDEFAULT";
                    defSprite = "DefaultKey";
                }
                currentImg.sprite = SystemManager.Instance.LoadedSprites.TryGetValue(key, out sprite) ? sprite : SystemManager.Instance.LoadedSprites[defSprite];
                nameTitle.text =  TextManager.Instance.TryGetMenuText(key, out keyName) ? keyName : TextManager.Instance.GetMenuText(defName);
                lore.text = TextManager.Instance.TryGetMenuText(key + "_D", out keyName) ? keyName : TextManager.Instance.GetMenuText(defName + "_D");
                leftArrow.gameObject.SetActive(itemIndex > 0);
                rightArrow.gameObject.SetActive(itemIndex < keys.Count - 1);
                break;

            case PanelType.Weapons:
                // While this weapon's tutorial panel is open, left/right input is ignored so the
                // panel stays with its weapon.
                if (!tutorialPanels[itemIndex].activeSelf)
                {

                    if (horizontal > 0.01f && weapons.Count > itemIndex + 1)
                    {
                        itemIndex++;
                    }
                    else if (horizontal < -0.01f && itemIndex - 1 > -1)
                    {
                        itemIndex--;
                    }
                }
                Sprite weapon = weapons[itemIndex];
                currentImg.sprite = weapon;
                nameTitle.text = TextManager.Instance.GetMenuText(weapon.name);
                lore.text = TextManager.Instance.GetMenuText(weapon.name + "_D");
                leftArrow.gameObject.SetActive(itemIndex > 0);
                rightArrow.gameObject.SetActive(itemIndex < weapons.Count - 1);
                // showPanel is true when the panel is hidden, so one press toggles it. Cancel only
                // counts while the panel is open, so it can close the panel but never open it.
                bool showPanel = !tutorialPanels[itemIndex].activeSelf;
                if (Input.GetKeyDown("joystick button 3") || Input.GetKeyDown(KeyCode.Space) || (!showPanel && InputManager.Instance.GetInputDown("CANCEL")))
                {
                    tutorialPanels[itemIndex].SetActive(showPanel);
                    // On opening, every Selectable that exists now is recorded and disabled; on
                    // closing, that same recorded list is enabled again.
                    if (showPanel)
                    {
                        deactivatedSelects.Clear();
                        deactivatedSelects.AddRange(Selectable.allSelectables);
                    }
                    for (int i = 0; i < deactivatedSelects.Count; ++i)
                    {
                        deactivatedSelects[i].enabled = !showPanel;
                    }
                }
                break;

            default:
                // Objects has no browsing logic, so Update does nothing in that category.
                return;
        }

    }

    private void PlayButtonSound()
    {
        // Plays at the player's position moved one unit along -z, or at a fixed point when there
        // is no player.
        AudioManager.Instance.PlaySound("BambooHit", PlayerMovement.Instance != null ? PlayerMovement.Instance.transform.position - Vector3.forward : new Vector3(0, 1, -9), 1.0f, 1.0f);
    }

    public void OnConsumables()
    {
        panelType = PanelType.Consumables;
        List<Item> temp = PlayerCombatant.Instance.inventory.GetSortedItems();
        itemIndex = 0;
        // A null list from the inventory keeps the items shown before.
        if (temp != null)
        {
            items = temp;
        }
        nameTitle.gameObject.SetActive(true);
        tutorialButton.SetActive(false);
        // With at least one item the widgets are shown and Update fills them on the next frame.
        // With none, the EMPTY texts replace the name and description.
        if (items.Count > 0)
        {
            currentImg.gameObject.SetActive(true);
            quantity.gameObject.SetActive(true);
            leftArrow.gameObject.SetActive(false);
            rightArrow.gameObject.SetActive(true);
        }
        else
        {
            currentImg.gameObject.SetActive(false);
            quantity.gameObject.SetActive(false);
            leftArrow.gameObject.SetActive(false);
            rightArrow.gameObject.SetActive(false);
            nameTitle.text = TextManager.Instance.GetMenuText("EMPTY");
            lore.text = TextManager.Instance.GetMenuText("EMPTY_D");
        }
        PlayButtonSound();
    }

    public void OnObjects()
    {
        panelType = PanelType.Objects;
        itemIndex = 0;
        tutorialButton.SetActive(false);
        PlayButtonSound();
    }

    public void OnWeapons()
    {
        panelType = PanelType.Weapons;
        itemIndex = 0;
        nameTitle.gameObject.SetActive(true);
        currentImg.gameObject.SetActive(true);
        leftArrow.gameObject.SetActive(false);
        rightArrow.gameObject.SetActive(true);
        quantity.gameObject.SetActive(false);
        tutorialButton.SetActive(true);
        PlayButtonSound();
    }

    public void OnKeys()
    {
        panelType = PanelType.Keys;
        itemIndex = 0;
        nameTitle.gameObject.SetActive(true);
        tutorialButton.SetActive(false);
        // Refilled from DataManager.Keys each time the category opens, so keys gained meanwhile
        // appear on the next open.
        keys.Clear();
        if (DataManager.Keys.Count > 0)
        {
            keys.AddRange(DataManager.Keys);
            currentImg.gameObject.SetActive(true);
            quantity.gameObject.SetActive(false);
            leftArrow.gameObject.SetActive(false);
            rightArrow.gameObject.SetActive(true);
        }
        else
        {
            currentImg.gameObject.SetActive(false);
            quantity.gameObject.SetActive(false);
            leftArrow.gameObject.SetActive(false);
            rightArrow.gameObject.SetActive(false);
            nameTitle.text = TextManager.Instance.GetMenuText("EMPTY");
            lore.text = TextManager.Instance.GetMenuText("EMPTY_D");
        }
        PlayButtonSound();
    }

    private IEnumerator AutoSelect()
    {
        // Waits one frame before selecting. Selecting bs[1] before bs[0] makes the second call a
        // real selection change even if bs[0] was already selected. At least two Button children
        // are required.
        yield return null;
        Button[] bs = GetComponentsInChildren<Button>();
        bs[1].Select();
        bs[0].Select();
    }

    public void OnEnable()
    {
        // In the first 0.1 s after a scene loads this does nothing, leaving the first setup to
        // Start.
        if (Time.timeSinceLevelLoad > 0.1f)
        {
            OnConsumables();
            StartCoroutine(AutoSelect());
        }
    }

    public void OnDisable()
    {
        if (Time.timeSinceLevelLoad > 0.1f)
        {
            // Re-enables any Selectables that a still-open tutorial panel had disabled, then
            // reruns Start to hide the widgets and return to consumables.
            for (int i = 0; i < deactivatedSelects.Count; ++i)
            {
                deactivatedSelects[i].enabled = true;
            }
            Start();
        }
    }
}
