/*
 * Lists save slots and handles saving, loading and deleting in either save or load mode.
 * UpdateSlots rebuilds the list from DataManager.GetSavedGamesList, cloning a template once per
 * save. Each clone is named after its index into savesList, which is how later handlers find that
 * slot's save. Clicking a slot or delete opens a confirmation and records the slot in
 * selectedSlot; the confirm handlers then act on it and rebuild the list. Focus changes wait one
 * frame in a coroutine, and the menu stays hidden until ActivateSaveLoadMenu shows it and pauses
 * the game.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SaveLoadMenu : MonoBehaviour
{
    public static SaveLoadMenu Instance { get; set; }
    public GameObject titleLoad;
    public GameObject titleSave;
    public GameObject slotTemplate;
    public GameObject newSave;

    public GameObject saveMessage;
    public GameObject loadMessage;
    public GameObject deleteMessage;
    
    public bool saveMode = true;
    /// <summary>
    /// Slot that opened the current message. Its name is either an index into savesList or the name
    /// of the newSave button.
    /// </summary>
    [HideInInspector] public GameObject selectedSlot;

    /// <summary>
    /// Same order as the clones' numeric names.
    /// </summary>
    private List<DataManager.SaveMetadata> savesList;

    public void Awake()
    {
        if(Instance != null)
        {
            // Destroy(this) removes only this component, not its GameObject.
            Destroy(this);
            return;
        }
        else
        {
            Instance = this;
        }

        // Built here so the list exists before the menu is first shown.
        UpdateSlots();

        titleLoad.SetActive(false);
        titleSave.SetActive(false);

        gameObject.SetActive(false);
    }

    void Update()
    {
        if(Input.GetButtonDown("Cancel"))
        {
            OnCancel();
        }
    }

    public void OnCancel()
    {
        // Cancel closes an open message first. On the title screen it then returns to the main
        // menu; elsewhere it closes the menu and unpauses.
        if (saveMessage.activeSelf || loadMessage.activeSelf || deleteMessage.activeSelf)
        {
            HideConfirmMessage();
        }
        else if(MainMenu.Instance != null)
        {
            MainMenu.Instance.OnExitNo();
        }
        else
        {
            DeactivateSaveLoadMenu();
        }
    }

    public void UpdateSlots()
    {
        Transform parent = slotTemplate.transform.parent;
        Transform lastSiblingCopy = null;

        // Destroy is deferred to the end of the frame, so childCount stays stable during this
        // loop. The template, the newSave button and a child tagged "Ignore" are kept.
        for (int i = 0; i < parent.childCount; i++)
        {
            Transform t = parent.GetChild(i);
            bool isLastSibling = t.gameObject.CompareTag("Ignore");

            if (t != slotTemplate.transform && t != newSave.transform && !isLastSibling)
            {
                Destroy(t.gameObject);
            }
            else if (isLastSibling)
            {
                // The "Ignore" child is moved back to the end after the new clones are appended.
                lastSiblingCopy = t;
            }
        }

        // Activated only while cloning, so the clones start active.
        slotTemplate.SetActive(true);

        savesList = DataManager.GetSavedGamesList();
        int index = 0;
        foreach (DataManager.SaveMetadata metadata in savesList)
        {
            GameObject newButton = Instantiate(slotTemplate);
            newButton.transform.SetParent(slotTemplate.transform.parent);
            newButton.transform.localScale = Vector3.one;
            // SaveLoadSlot and DeleteSlot parse this name back into a savesList index.
            newButton.name = index.ToString();

            Text text = newButton.GetComponentInChildren<Text>();
            text.text = metadata.ToString();

            RawImage image = newButton.GetComponentInChildren<RawImage>();
            image.texture = metadata.screenshot;

            index++;
        }

        if (lastSiblingCopy != null)
        {
            lastSiblingCopy.SetAsLastSibling();
        }

        slotTemplate.SetActive(false);
    }

    public void ActivateSaveLoadMenu(bool toSave)
    {
        titleLoad.SetActive(!toSave);
        titleSave.SetActive(toSave);

        SystemManager.Instance.TogglePause(true);
        saveMode = toSave;
        // Activated before SelectFirstSelectable, because Unity cannot start a coroutine on an
        // inactive GameObject.
        gameObject.SetActive(true);

        // The new-save entry exists only in save mode.
        newSave.SetActive(saveMode);
        SelectFirstSelectable(gameObject);
    }

    public void DeactivateSaveLoadMenu()
    {
        // Move to top scroll;
        GetComponentInChildren<Scrollbar>(true).value = 1;

        SystemManager.Instance.TogglePause(false);
        gameObject.SetActive(false);

        // This also plays the click sound and returns focus to the selected slot, if any.
        HideConfirmMessage();
    }

    private void PlayButtonSound()
    {
        AudioManager.Instance.PlaySound("BambooHit", PlayerMovement.Instance != null ? PlayerMovement.Instance.transform.position - Vector3.forward : new Vector3(0f, 1f, -9f));
    }

    /* HELPER METHODS */

    public void ShowConfirmMessage(GameObject button)
    {
        PlayButtonSound();

        selectedSlot = button;

        if (saveMode)
        {
            saveMessage.SetActive(true);
            SelectFirstSelectable(saveMessage);
        }
        else
        {
            loadMessage.SetActive(true);
            SelectFirstSelectable(loadMessage);
            AudioManager.Instance.PlaySound("Load", new Vector3(0f, 1f, -9f));
        }
    }

    public void ShowDeleteMessage(GameObject button)
    {
        PlayButtonSound();

        selectedSlot = button;

        deleteMessage.SetActive(true);
        SelectFirstSelectable(deleteMessage);
    }

    public void HideConfirmMessage()
    {
        PlayButtonSound();

        // Focus goes back to the slot that opened the message; with no slot set, nothing is
        // selected.
        SelectFirstSelectable(selectedSlot);
        selectedSlot = null;

        saveMessage.SetActive(false);
        loadMessage.SetActive(false);
        deleteMessage.SetActive(false);
    }

    private void SelectFirstSelectable(GameObject target)
    {
        if (target != null)
        {
            StartCoroutine(CoroutineSelectFirstSelectable(target));
        }
    }

    private IEnumerator CoroutineSelectFirstSelectable(GameObject target)
    {
        // Waits one frame so selection happens after the objects activated this frame have
        // started.
        yield return null;
        Selectable s = target.GetComponentInChildren<Selectable>();
        if (s != null)
        {
            s.Select();
        }
    }

    public void SaveLoadSlot()
    {
        if (selectedSlot == null)
        {
            return;
        }

        PlayButtonSound();

        saveMessage.SetActive(false);
        loadMessage.SetActive(false);

        if (saveMode)
        {
            int existing;
            // A numeric name overwrites that existing save; for example, "2" uses savesList[2].
            // Any other name, such as the newSave button's, creates a new save.
            if (int.TryParse(selectedSlot.name, out existing))
            {
                DataManager.SaveGame(savesList[existing].localPath);
            }
            else
            {
                DataManager.NewSaveGame();
            }

            UpdateSlots();
        }
        else
        {
            // Load mode reads the save's data and then loads the scene stored in its metadata.
            DataManager.SaveMetadata metadata = savesList[int.Parse(selectedSlot.name)];
            DataManager.LoadGame(metadata.localPath);
            LoadingScreen.LoadScene(metadata.scene);
        }
    }

    public void DeleteSlot()
    {
        PlayButtonSound();

        deleteMessage.SetActive(false);
        // The index comes from the slot's name, as set in UpdateSlots.
        DataManager.DeleteGame(savesList[int.Parse(selectedSlot.name)].localPath);
        selectedSlot = null;

        UpdateSlots();
    }

    public void SaveNewSlot()
    {
        PlayButtonSound();

        // Creates a save without a confirmation message, then rebuilds the list.
        DataManager.NewSaveGame();
        UpdateSlots();
    }
}
