/*
 * Draws the player's HUD as a singleton: vital bars, arrow count, the selected-item slot with its
 * swap and use animations, the lock-on marker, the interact prompt, item log messages, and the
 * pause, map and death menus. Awake builds the pooled objects, Start records rest positions and
 * colors and starts the fade-in and interact coroutines, Update handles death and menu input, and
 * LateUpdate refreshes the displays each frame. LateUpdate consumes the selectedChanged and
 * selectedUsed flags that the inventory and Item.Use set. The animation coroutines share
 * changingObject, which freezes arrow updates and holds back new use animations while one runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PlayerHUD : MonoBehaviour
{
    private const string OBJ_R = "OBJ_R";
    private const string OBJ_U = "OBJ_U";
    private const string PAUSE = "PAUSE";
    private const string MAP = "MAP";
    private const string _Filled = "_Filled";

    public GameObject pauseMenu;
    public GameObject mapMenu;
    public GameObject deathMenu;
    public Image blackScreen;

    public Image life;
    public Image bleed;
    public Image lifeBG;
    public Image energy;
    public Color energyBoostedColor;
    public Image katana;

    public Image itemsHud;
    public Image selectedItem;
    public Image[] selectionArrows;
    public Text arrows;
    public Text objectQuantity;
    public GameObject interactPrefab;
    public GameObject lockPrefab;
    public ItemLog itemLogPrefab;
    /// <summary>
    /// Holds idle log widgets: LogItem dequeues one and each widget re-enqueues itself when its
    /// animation ends, so at most eleven logs show at once.
    /// </summary>
    private readonly Queue<ItemLog> itemLogPool = new Queue<ItemLog>();

    private int lastArrowCount;

    /// <summary>
    /// Rest positions of the slot and the arrows, recorded in Start; the swap animation snaps back
    /// to them when it finishes.
    /// </summary>
    private Vector2 selectedItemOrgPos;
    private Vector2[] selArrowsOrgPos;
    /// <summary>
    /// True while ObjectUsed or ChangeObjectAnimation runs; it freezes arrow visibility and delays
    /// a new use animation until it clears.
    /// </summary>
    private bool changingObject;
    /// <summary>
    /// Last time the selection changed, was used or browsed; the item HUD starts fading
    /// itemHudDuration seconds after it.
    /// </summary>
    private float lastTimeUsed;
    /// <summary>
    /// Filled in Start in this order: frame color, white for the slot, quantity text color, arrow
    /// color; the fade-back in LateUpdate reads them by index.
    /// </summary>
    public Color[] itemHudOrgColors;
    private Sprite voidImage;

    private float lastStoryEventTime;
    private float lastMapOpen;

    private GameObject interactsHud;
    private GameObject lockHud;

    public string deathSound = "DeathSound";
    public float itemHudDuration = 4.0f;
    private Coroutine deathCoroutine;

    /// <summary>
    /// Cleared when the fade starts, so the original colors are restored only once when activity
    /// resumes.
    /// </summary>
    private bool fullAlpha = true;

    public static PlayerHUD Instance {get; private set;}

    void Awake()
    {
        // A second HUD destroys its own GameObject and leaves the first instance in place.
        if (Instance != null)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;

        interactsHud = Instantiate(interactPrefab);
        interactsHud.SetActive(false);

        lockHud = Instantiate(lockPrefab);
        lockHud.SetActive(false);

        for (int i = 0; i < 11; i++)
        {
            ItemLog il = Instantiate(itemLogPrefab, itemsHud.transform.parent);
            // il is declared inside the loop, so each lambda captures its own widget and returns
            // that widget to the pool.
            il.onFinishedAnimation += () => EnqueueItemLog(il);
            itemLogPool.Enqueue(il);
        }
    }

    void Start()
    {
        //Activate all the members of the hud
        for (int i = 0; i < transform.childCount; i++)
        {
            transform.GetChild(i).gameObject.SetActive(true);
        }

        StoryManager.Instance.gameObject.SetActive(false);

        pauseMenu.SetActive(false);
        deathMenu.SetActive(false);
        mapMenu.SetActive(false);

        selectedItem.color = Color.clear;
        selectedItemOrgPos = selectedItem.rectTransform.anchoredPosition;

        objectQuantity.text = string.Empty;
        // The slot's own sprite is the empty-slot image, taken before a selected item's icon
        // replaces it.
        voidImage = selectedItem.sprite;
        if (PlayerCombatant.Instance.inventory.selected != null)
        {
            selectedItem.sprite = PlayerCombatant.Instance.inventory.selected.icon;
            objectQuantity.text = PlayerCombatant.Instance.inventory.selected.Quantity.ToString();
        }

        selArrowsOrgPos = new Vector2[4];
        // Four arrows are expected; indices 0 and 2 pair with the y of a selection change and 1
        // and 3 with its x, the same order GetPosibleChanges uses.
        for (int i = 0; i < 4; i++)
        {
            selArrowsOrgPos[i] = selectionArrows[i].rectTransform.anchoredPosition;
        }

        itemHudOrgColors = new Color[]
        {
            itemsHud.color,
            Color.white ,
            objectQuantity.color,
            selectionArrows[0].color
        };

        //Keep the game paused behind the black screen until the terrain has loaded
        StartCoroutine(FadeIn());

        //InteractHud Coroutine
        StartCoroutine(InteractablesHUD());
    }

    private void EnqueueItemLog(ItemLog itemLog)
    {
        itemLogPool.Enqueue(itemLog);
    }

    public void LogItem(string text, float duration = 2.0f)
    {
        // With the pool empty the message is dropped and only an error is logged.
        if (itemLogPool.Count > 0)
        {
            var itemLog = itemLogPool.Dequeue();

            itemLog.StartLog(text, duration);
        }
        else
        {
            Debug.LogError("Out of item logs for " + text);
        }
    }

    public void Fade(bool inToBlack, float time = 0.25f)
    {
        // A zero-length cross fade snaps the start alpha, then the second call fades from it; with
        // inToBlack true the screen goes from clear to black over time, and ignoreTimeScale lets
        // it run while paused.
        blackScreen.CrossFadeAlpha((inToBlack ? 0 : 1), 0, true);
        blackScreen.CrossFadeAlpha((inToBlack ? 1 : 0), time, true);
    }

    IEnumerator FadeIn()
    {
        // Starts paused and waits one second of unscaled time, then waits for the terrain when a
        // TerrainManager exists, before unpausing and fading the black screen out over half a
        // second.
        SystemManager.Instance.TogglePause(true);
        yield return new WaitForSecondsRealtime(1.0f);
        while (TerrainManager.Instance != null && !TerrainManager.Instance.IsFinishedLoading())
        {
            yield return null;
        }

        SystemManager.Instance.TogglePause(false);
        blackScreen.CrossFadeAlpha(0, 0.5f, true);
    }

    void Update()
    {
        if (PlayerCombatant.Instance.dead)
        {
            // deathCoroutine stays set once started, so OnDeath runs only once however many frames
            // the player is dead.
            if (deathCoroutine == null)
            {
                deathCoroutine = StartCoroutine(OnDeath());
            }
        }
        else
        {
            if (CanPause())
            {
                // The pause menu toggles only while the map is closed and the options menu isn't
                // in a sub-menu; otherwise the map toggles while the pause menu is closed, on MAP
                // or, with the map open, on CANCEL.
                if (!mapMenu.activeSelf && InputManager.Instance.GetInputDown(PAUSE)
                    && (OptionsMenu.Instance == null
                    || !OptionsMenu.Instance.insideSubMenu))
                {
                    TogglePause();
                }
                else if (!pauseMenu.activeSelf
                         &&
                         (InputManager.Instance.GetInputDown(MAP)
                         ||
                         (mapMenu.activeSelf
                         && InputManager.Instance.GetInputDown("CANCEL"))))
                {
                    // Both lines read the map's state before it flips: opening the map pauses,
                    // closing it unpauses.
                    SystemManager.Instance.TogglePause(!mapMenu.activeSelf);
                    mapMenu.SetActive(!mapMenu.activeSelf);
                    // The load sound plays only on opening and at most once per second of unscaled
                    // time, since lastMapOpen is set only when it plays.
                    if (Time.unscaledTime - lastMapOpen > 1.0f)
                    {
                        if (mapMenu.activeSelf)
                        {
                            lastMapOpen = Time.unscaledTime;
                            AudioManager.Instance.PlaySound("Load", PlayerCombatant.Instance.transform.position);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Pausing is blocked during story events and while the save/load menu is shown; with the pause
    /// menu open it also needs PauseMenu to allow resuming, so the same check gates closing it.
    /// </summary>
    public bool CanPause()
    {
        return !StoryManager.Instance.IsEventInProgress
               &&
               !SaveLoadMenu.Instance.gameObject.activeSelf 
               && 
               (
               !pauseMenu.activeSelf 
               ||
               PauseMenu.Instance.CanResume()
               );
    }

    IEnumerator OnDeath()
    {
        yield return new WaitForSeconds(1.0f);//Wait the death it self
        deathMenu.SetActive(true);
        // Indices follow GetComponentsInChildren order; the first two fade in after the one-second
        // wait, while the third stays hidden and fades in three seconds later.
        var im = deathMenu.GetComponentsInChildren<Image>();
        im[2].canvasRenderer.SetAlpha(0);
        SystemManager.Instance.Restart(4.0f);
        im[0].canvasRenderer.SetAlpha(0);
        im[0].CrossFadeAlpha(0.85f, 1.0f, true);
        im[1].canvasRenderer.SetAlpha(0);
        im[1].CrossFadeAlpha(1.0f, 1.0f, true);
        AudioManager.Instance.PlaySound(deathSound, PlayerMovement.Instance.transform.position - Vector3.forward);
        yield return new WaitForSeconds(3.0f);
        im[2].CrossFadeAlpha(1.0f, 1.0f, true);
    }

    public void TogglePause()
    {
        StartCoroutine(TogglePauseEnumerator());
    }

    IEnumerator TogglePauseEnumerator()
    {
        // When the game is already paused the toggle waits one frame before unpausing and hiding
        // the menu.
        if (SystemManager.Instance.IsPaused)
        {
            yield return null;
        }
        SystemManager.Instance.TogglePause(!pauseMenu.activeSelf);
        pauseMenu.SetActive(!pauseMenu.activeSelf);
    }

    void LateUpdate()
    {
        // The HUD root, three parents above the life bar, hides during story events and returns
        // only 0.5 seconds after the last frame of one.
        if (StoryManager.Instance.IsEventInProgress)
        {
            lastStoryEventTime = Time.time;
            life.transform.parent.parent.parent.gameObject.SetActive(false);
        }
        else if (Time.time - lastStoryEventTime > 0.5f)
        {
            life.transform.parent.parent.parent.gameObject.SetActive(true);
        }
        //Vital Signs
        //Health
        life.material.SetFloat(_Filled, Mathf.Lerp(life.material.GetFloat(_Filled), PlayerCombatant.Instance.GetHealthPercentage(), 0.15f));

        //Bleeding
        bleed.fillAmount = Mathf.Lerp(bleed.fillAmount, PlayerCombatant.Instance.GetBleedPercentage(), 0.15f);

        //BackGround of Life
        lifeBG.material.SetFloat(_Filled, Mathf.Lerp(lifeBG.material.GetFloat(_Filled), PlayerCombatant.Instance.GetHealthPercentage(), 0.15f));

        //Energy
        energy.material.SetFloat(_Filled, Mathf.Lerp(energy.material.GetFloat(_Filled), PlayerCombatant.Instance.GetEnergyPercentage(), 0.15f));
        // The fills above each close 15% of the gap to their target per frame: from 0 toward 1
        // they read 0.15, then 0.2775, then about 0.386. The energy bar takes energyBoostedColor
        // while a boost is active.
        energy.material.SetColor("_Color", PlayerCombatant.Instance.IsEnergyBoosted() ? energyBoostedColor : Color.white);

        //Katana
        katana.material.SetFloat(_Filled, Mathf.Lerp(katana.material.GetFloat(_Filled), PlayerCombatant.Instance.GetKatanaPercentage(), 0.15f));

        //Arrows
        var arrowCout = PlayerCombatant.Instance.Arrows;
        // The text is rebuilt only when the count changes, and turns red at or above maxArrows.
        if (lastArrowCount != arrowCout)
        {
            lastArrowCount = arrowCout;
            arrows.color = arrowCout >= PlayerCombatant.Instance.maxArrows ? Color.red : Color.white;
            arrows.text = arrowCout.ToString();
        }

        //Select and first show of second HUD
        if (PlayerCombatant.Instance.inventory.selectedChanged)
        {
            // A selection change resets the fade timer; the swap animation runs only when
            // something is selected, and the flag is cleared either way.
            lastTimeUsed = Time.time;

            if (PlayerCombatant.Instance.inventory.selected != null)
            {
                PlayerCombatant.Instance.inventory.selectedChanged = false;
                StartCoroutine(ChangeObjectAnimation());
            }
            else
            {
                PlayerCombatant.Instance.inventory.selectedChanged = false;
            }
        }
        else if (!changingObject && PlayerCombatant.Instance.inventory.selectedUsed)
        {
            // Reached only outside a swap animation; during one, selectedUsed stays set, so the
            // use animation plays once the swap ends.
            lastTimeUsed = Time.time;

            PlayerCombatant.Instance.inventory.selectedUsed = false;
            StartCoroutine(ObjectUsed());
        }
        else if (PlayerCombatant.Instance.inventory.selected != null)
        {
            if (Mathf.Abs(InputManager.Instance.GetAxis(OBJ_R)) > 0.001f
                ||
                Mathf.Abs(InputManager.Instance.GetAxis(OBJ_U)) > 0.001f)
            {
                lastTimeUsed = Time.time;
            }
        }

        Color colorFade = Color.clear;
        // Fades after itemHudDuration idle seconds, or after 0.5 s with an empty inventory; alpha
        // drops by deltaTime per frame, so a fully opaque part clears in about one second.
        if ((Time.time - lastTimeUsed > itemHudDuration
             ||
             (PlayerCombatant.Instance.inventory.items.Count < 1 && Time.time - lastTimeUsed > 0.5f)))
        {
            fullAlpha = false;
            colorFade = new Color(0, 0, 0, Time.deltaTime);

            itemsHud.color -= colorFade;
            itemsHud.color = itemsHud.color.Clamp();

            selectedItem.color -= colorFade;
            selectedItem.color = selectedItem.color.Clamp();

            objectQuantity.color -= colorFade;
            objectQuantity.color = objectQuantity.color.Clamp();

            foreach (var item in selectionArrows)
            {
                item.color -= colorFade;
                item.color = item.color.Clamp();
            }
        }
        else if (!fullAlpha)
        {
            // First frame after activity resumes: restore the colors recorded in Start, with the
            // quantity red when the stack is at maxObjects.
            fullAlpha = true;
            itemsHud.color = itemHudOrgColors[0];
            selectedItem.color = itemHudOrgColors[1];
            objectQuantity.color
                = (PlayerCombatant.Instance.inventory.selected != null
                    &&
                    PlayerCombatant.Instance.inventory.selected.Quantity 
                    >= 
                    PlayerCombatant.Instance.maxObjects)
                ? Color.red
                : itemHudOrgColors[2];

            foreach (var item in selectionArrows)
            {
                item.color = itemHudOrgColors[3];
            }
        }
        else
        {
            objectQuantity.color
                = (PlayerCombatant.Instance.inventory.selected != null
                    &&
                    PlayerCombatant.Instance.inventory.selected.Quantity
                    >=
                    PlayerCombatant.Instance.maxObjects)
                ? Color.red
                : itemHudOrgColors[2];
        }

        UpdateSelectionArrows();


        //Lock aim system Hud
        if (PlayerMovement.Instance.selectedEne != null)
        {
            // The marker sits on the locked enemy while keeping its own z. It is tinted from dark
            // red at zero health to white at full health, and its alpha rises 8 per second up to
            // 0.5.
            lockHud.SetActive(true);
            CombatantAI ene = PlayerMovement.Instance.selectedEne;

            Vector3 pos = ene.transform.position;
            pos.z = lockHud.transform.position.z;

            lockHud.transform.position = pos;
            var lockHudRender = lockHud.GetComponent<SpriteRenderer>();

            Color color = Color.Lerp(new Color(0.5f, 0.1f, 0.1f), Color.white, ene.GetHealthPercentage());
            color.a = Mathf.Min(lockHudRender.color.a + 8.0f * Time.deltaTime, 0.5f);
            lockHudRender.color = color;
        }
        else
        {
            // Without a target it fades at 8 per second, from the 0.5 cap to zero in about 0.06 s,
            // and is deactivated once nearly clear.
            var lockHudRender = lockHud.GetComponent<SpriteRenderer>();
            Color color = lockHudRender.color;
            color.a = Mathf.Max(lockHudRender.color.a - 8.0f*Time.deltaTime, 0.0f);
            lockHudRender.color = color;

            if (lockHudRender.color.a < 0.01f)
            {
                lockHud.SetActive(false);
            }
        }
    }

    private void UpdateSelectionArrows()
    {
        if (changingObject)
        {
            return;
        }

        var arrows = PlayerCombatant.Instance.inventory.GetPosibleChanges();
        for (int i = 0; i < arrows.Length; i++)
        {
            selectionArrows[i].enabled = arrows[i];
        }
    }

    private IEnumerator ObjectUsed()
    {
        yield return null;//Wait for selected to change if run out 

        // Shrinks the slot from scale 1 to about 0 over 0.1 s, since sVel is 10 per second on each
        // axis.
        float time = 0.1f;
        changingObject = true;
        Vector3 sVel = Vector3.one / time;
        while (time > 0.0f)
        {
            selectedItem.rectTransform.localScale -= sVel * Time.deltaTime;

            time -= Time.deltaTime;
            yield return null;
        }

        // selectedRunout is set when Item.Use removed the selected stack; this coroutine clears
        // it, which also releases ChangeObjectAnimation waiting on it.
        if (PlayerCombatant.Instance.inventory.selectedRunout)
        {
            PlayerCombatant.Instance.inventory.selectedRunout = false;
            if (PlayerCombatant.Instance.inventory.selected == null)
            {
                selectedItem.sprite = voidImage;
                selectedItem.color = Color.clear;
                selectedItem.rectTransform.localScale = Vector3.one;
                objectQuantity.text = string.Empty;
                // No new selection starts a swap animation to clear it.
                changingObject = false;
            }
            else
            {
                yield return new WaitForSeconds(0.1f);//Give time to go to new item
                selectedItem.rectTransform.localScale = Vector3.one;
            }
            // With a new selection, its swap animation takes over from here, so changingObject is
            // left for it to reset.
            yield break;//Close this, for the other
        }
        // The new count is written while the icon is shrunk, then the slot grows back over another
        // 0.1 s.
        objectQuantity.text = PlayerCombatant.Instance.inventory.selected.Quantity.ToString();
        time = 0.1f;

        while (time > 0.0f)
        {
            selectedItem.rectTransform.localScale += sVel * Time.deltaTime;

            time -= Time.deltaTime;
            yield return null;
        }
        changingObject = false;
        selectedItem.rectTransform.localScale = Vector3.one;
    }

    private IEnumerator ChangeObjectAnimation()
    {
        yield return null;//Wait until being runner out, it's a prediction

        // Waits until ObjectUsed has handled a run-out, so the two animations don't move the slot
        // at once.
        while (PlayerCombatant.Instance.inventory.selectedRunout)
        {
            yield return null;
        }

        //GO GO GO
        changingObject = true;
        // Phase one fades the old icon and slides it against the change direction; phase two swaps
        // the icon and slides it in from the other side. With lastChangeDirection (1, 0), vel is
        // (500, 0): the icon moves to -50 in x, jumps to +50, and ends at rest. A zero direction,
        // as after AddItem, only fades.
        float time = 0.1f;
        float step = -1.0f / time;
        Vector2 vel = PlayerCombatant.Instance.inventory.lastChangeDirection * 50 / time;
        float arrowVel = 40.0f / time;

        List<int> arrowsIndex = new List<int>();
        // Only the arrows on the axes of the change move: 0 or 2 for y, 1 or 3 for x.
        if (PlayerCombatant.Instance.inventory.lastChangeDirection.y > 0)
        {
            arrowsIndex.Add(0);
        }
        else if (PlayerCombatant.Instance.inventory.lastChangeDirection.y < 0)
        {
            arrowsIndex.Add(2);
        }

        if (PlayerCombatant.Instance.inventory.lastChangeDirection.x > 0)
        {
            arrowsIndex.Add(1);
        }
        else if (PlayerCombatant.Instance.inventory.lastChangeDirection.x < 0)
        {
            arrowsIndex.Add(3);
        }

        while (time > 0.0f)
        {
            Color colorFade = new Color(0, 0, 0, step * Time.deltaTime);
            selectedItem.color += colorFade;
            selectedItem.rectTransform.anchoredPosition -= vel * Time.deltaTime;
            foreach (var index in arrowsIndex)
            {
                // The cosine runs from -1 to 1 as time drops from 0.1 to 0, so each arrow is
                // pushed along its up vector and then pulled back, ending near its start before
                // being reset below.
                selectionArrows[index].rectTransform.anchoredPosition -= selectionArrows[index].rectTransform.up.ToVector2() * arrowVel * Time.deltaTime * Mathf.Cos(time/0.1f*3.141592f);
            }

            time -= Time.deltaTime;
            yield return null;
        }

        time = 0.1f;

        selectedItem.sprite = PlayerCombatant.Instance.inventory.selected.icon;
        selectedItem.rectTransform.anchoredPosition = selectedItemOrgPos + vel * time;
        objectQuantity.text = PlayerCombatant.Instance.inventory.selected.Quantity.ToString();
        foreach (var index in arrowsIndex)
        {
            selectionArrows[index].rectTransform.anchoredPosition = selArrowsOrgPos[index];
        }

        while (time > 0.0f)
        {
            Color colorFade = new Color(0, 0, 0, step * Time.deltaTime);
            selectedItem.color -= colorFade;
            selectedItem.rectTransform.anchoredPosition -= vel * Time.deltaTime;

            time -= Time.deltaTime;
            yield return null;
        }
        // Ends exactly at the rest position and full white, whatever the timed steps left over.
        changingObject = false;
        selectedItem.rectTransform.anchoredPosition = selectedItemOrgPos;
        selectedItem.color = Color.white;
        objectQuantity.color
            = PlayerCombatant.Instance.inventory.selected.Quantity
            >=
            PlayerCombatant.Instance.maxObjects
            ? Color.red
            : itemHudOrgColors[2];
    }

    private IEnumerator InteractablesHUD()
    {
        yield return null;
        while (true)
        {
            Interactable selected = null;
            float closest = float.MaxValue;
            // Picks the closest interactable that needs interaction and can be activated,
            // comparing squared distances, which keep the same order without a square root.
            foreach (var item in Interactable.ActiveInteractables)
            {
                if (item.NeedsToInteract() 
                    && 
                    item.CanActivate())
                {
                    var sqrDist = (item.transform.position - PlayerMovement.Instance.transform.position).ToVector2().sqrMagnitude;
                    if (sqrDist < closest)
                    {
                        closest = sqrDist;
                        selected = item;
                    }
                }
            }

            if (selected != null)
            {
                interactsHud.transform.position = selected.transform.position - Vector3.forward*2.0f;
                interactsHud.SetActive(true);
            }
            else
            {
                interactsHud.SetActive(false);
            }

            yield return null;
        }
    }
}
