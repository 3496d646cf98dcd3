/*
 * Plays a story event. StartEvent loads a language-specific text asset, splits it into entries and
 * wraps long ones into pages, and EventUpdate then steps through them frame by frame. Entries
 * starting with a command prefix change faces, audio, fades, backgrounds, the cutscene or day and
 * night without waiting. Other entries are revealed gradually through the text material's _Filled
 * value and advanced by player input. While an event runs, gameplay is paused, fully or, with a
 * cutscene, gameplay only. At the end the given flag is added to DataManager.Flags, which
 * IsFlagSet queries with & and ! syntax.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class StoryManager : MonoBehaviour
{
    private static readonly string FOLDER = "Story/";
    /// <summary>
    /// These are command prefixes. An entry is treated as a command only when it contains '#' and
    /// starts with one of them; otherwise it is shown as text.
    /// </summary>
    private static readonly string FACE_SEPARATOR = "F#";
    private static readonly string SOUND_SEPARATOR = "S#";
    private static readonly string AMBIENCE_SEPARATOR = "A#";
    private static readonly string MUSIC_SEPARATOR = "M#";
    private static readonly string FADEOUT_SEPARATOR = "FADEOUT#";
    private static readonly string FADEIN_SEPARATOR = "FADEIN#";
    private static readonly string BACKGROUND_SEPARATOR = "BG#";
    private static readonly string NEXT_ACTION_SEPARATOR = "NEXT#";
    private static readonly string LOOK_SEPARATOR = "LOOK#";
    private static readonly string HIDE_SEPARATOR = "HIDE#";
    private static readonly string UNHIDE_SEPARATOR = "UNHIDE#";
    private static readonly string NIGHT_SEPARATOR = "NIGHT#";
    private static readonly string CREDITS_SEPARATOR = "CREDITS#";

    public List<Sprite> faces;
    public Text uiText;
    public Image textBG;
    public Image faceImage;
    public Image nextArrow;
    public Image blackScreen;
    public Image background;

    public static StoryManager Instance { get; private set; }
    public bool IsEventInProgress { get; private set; }

    /// <summary>
    /// Entries of up to this many characters stay whole, and this is also the divisor that turns a
    /// line's length into the reveal progress it needs.
    /// </summary>
    public int maxCharacters = 256;
    /// <summary>
    /// Reveal progress gained per real second; at 0.5, a 128-character line with maxCharacters 256
    /// needs one second before it can advance.
    /// </summary>
    public float speed = 0.5f;
    public List<string> currentEvent;
    public int index;

    /// <summary>
    /// Invoked by SetFlag for every non-empty flag, including one that was already set.
    /// </summary>
    public System.Action onFlagSet;

    private Material mat;
    private Dictionary<string, Sprite> facesDic;

    void Awake()
    {
        Instance = this;
        mat = uiText.material;
        nextArrow.gameObject.SetActive(false);
        gameObject.SetActive(false);
        blackScreen.canvasRenderer.SetAlpha(0);
        background.canvasRenderer.SetAlpha(0);

        facesDic = new Dictionary<string, Sprite>();
        foreach (var face in faces)
        {
            // Faces are looked up by sprite name, and a duplicate name makes Dictionary.Add throw.
            facesDic.Add(face.name, face);
        }

        // Make it active afterwards so it can load the stuff above while starting
        for (int i = 0; i < transform.childCount; i++)
        {
            transform.GetChild(i).gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Returns true for a null or empty condition. Otherwise every '&amp;'-separated part must
    /// hold, skipping empty parts, and a leading '!' requires the flag to be absent: "a&amp;!b" is
    /// true only when a is set and b is not.
    /// </summary>
    public bool IsFlagSet(string flag)
    {
        if (!string.IsNullOrEmpty(flag))
        {
            if (flag.Contains("&"))
            {
                var flags = flag.Split('&');
                foreach (var fl in flags)
                {
                    if (fl != string.Empty)
                    {
                        bool toNegate = false;
                        var currentFlag = fl;
                        if (currentFlag.IndexOf('!') == 0)
                        {
                            toNegate = true;
                            currentFlag = currentFlag.Substring(1);
                        }
                        bool isSet = DataManager.Flags.Contains(currentFlag);
                        if ((!toNegate && !isSet) || (toNegate && isSet))
                        {
                            return false;
                        }
                    }
                }
            }
            else
            {
                bool toNegate = false;
                var currentFlag = flag;
                if (currentFlag.IndexOf('!') == 0)
                {
                    toNegate = true;
                    currentFlag = currentFlag.Substring(1);
                }
                bool isSet = DataManager.Flags.Contains(currentFlag);
                if ((!toNegate && !isSet) || (toNegate && isSet))
                {
                    return false;
                }
            }
        }
        return true;
    }

    public bool SetFlag(string flag)
    {
        if (!string.IsNullOrEmpty(flag))
        {
            var result = DataManager.Flags.Add(flag);
            onFlagSet?.Invoke();
            return result;
        }
        return false;
    }

    public void ToggleHide(bool show)
    {
        uiText.enabled = show;
        textBG.enabled = show;
        faceImage.enabled = show;
        nextArrow.enabled = show;
    }

    /// <summary>
    /// The text asset is loaded from Story/&lt;id&gt;_&lt;language extension&gt;; flagSet is passed
    /// on to EventUpdate and added only when the event finishes or reaches credits.
    /// </summary>
    public void StartEvent(string id, string flagSet, Cutscene cutscene = null)
    {
        IsEventInProgress = true;
        gameObject.SetActive(true);
        var storyFile = Resources.Load<TextAsset>(FOLDER + id + "_" + TextManager.Instance.GetLanguageExtension()).text;
        // Curly braces and newlines (Windows ones too) all act as separators, so a line cannot
        // contain a brace. Pieces shorter than two characters are thrown away below.
        var sentences = new List<string>(storyFile.Split("{}\r\n".ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries));
        // Check if any of the sentences are too long, and split them up if they are
        currentEvent = new List<string>();
        // Sentences under maxLength characters (256 or fewer by default) are kept whole. Longer
        // ones are cut into pages of up to three lines, each line breaking at the last space
        // within about 80 characters.
        var maxLength = maxCharacters + 1;
        var minWrapLength = 80 - 1;
        for (int i = 0; i < sentences.Count; i++)
        {
            var sentence = sentences[i];
            var length = sentence.Length;
            if (string.IsNullOrEmpty(sentence) || length < 2)
            {
                continue;
            }
            int startIndex = 0;
            if (length < maxLength)
            {
                currentEvent.Add(sentence);
                continue;
            }

            // split the string into lines that fit into box. It would be better to do by word not by char
            while (startIndex < length)
            {
                int nextBreak = -1;
                int endIndex = startIndex;
                int n = 0;
                int[] stripsAdd = new int[3];

                // Look for 1 line split, them up to 2 (add extra line) and then up to 3 (add another extra line)
                for (n = 0; n < 3; n++)
                {
                    // Searches backwards for a space, starting about 80 characters past the
                    // current break and covering at most 79 characters, so each wrapped line stays
                    // under roughly 80 characters.
                    nextBreak = sentence.LastIndexOf(" ",
                        Mathf.Min(endIndex + minWrapLength + 1, length),
                        Mathf.Min(minWrapLength, (length - startIndex - 1)));
                    // Can't break anywhere, just leave it be.
                    if (nextBreak < 0 || nextBreak + 1 == endIndex ||
                        (length - endIndex) < minWrapLength) // or remaining length < minimum wrap length, don't wrap
                    {
                        // The rest of the sentence joins the current page whole; on the first pass
                        // over a short tail, this makes the tail its own page.
                        endIndex = length;
                        break;
                    }

                    // The next search starts just after the space, and up to three break positions
                    // are recorded per page.
                    endIndex = nextBreak + 1;
                    stripsAdd[n] = endIndex;
                }
                // Worked case: a 300-character sentence with regular spaces gets breaks near 80,
                // 160 and 240, and the page ends at the third. The tail of about 60 characters is
                // shorter than 79, so it becomes the next page whole.
                nextBreak = endIndex;

                if (nextBreak >= 0) // break and add extra spaces if possible.
                {
                    // add the line -1 (other wise it will add a blank line as well
                    string insideString = sentence.Substring(startIndex, nextBreak - startIndex);
                    for (int iIn = 0; iIn < n && stripsAdd[iIn] < nextBreak; iIn++)
                    {
                        // Newlines go at each recorded break except the page end. Adding iIn
                        // accounts for newlines already inserted, so breaks at 80 and 160 become
                        // indices 80 and 161.
                        insideString = insideString.Insert(stripsAdd[iIn] - startIndex + iIn, "\n");
                    }
                    currentEvent.Add(insideString);
                    startIndex = nextBreak; // move to next line
                }
                else // can't break anymore. Add remaining and quit
                {
                    currentEvent.Add(sentence.Substring(startIndex));
                    startIndex = length;
                    continue;
                }
            }
        }

        blackScreen.canvasRenderer.SetAlpha(0);
        background.canvasRenderer.SetAlpha(0);
        StartCoroutine(EventUpdate(cutscene, flagSet));
    }

    IEnumerator EventUpdate(Cutscene cutscene, string flagSet)
    {
        index = 0;
        ToggleHide(false);
        
        yield return null; // Wait for update to call so that player is idle

        PlayerMovement.Instance.SetIdle();
        PlayerCombatant.Instance.SetIdle();

        float t = 0;
        // The arrow's starting point is kept here and restored after each advance, because the
        // bobbing below shifts the arrow every frame.
        var orgPos = nextArrow.rectTransform.position;
        ToggleHide(true);

        // A face sprite named scroll1, if it is in faces, is shown until an F# command changes it.
        if (facesDic.TryGetValue("scroll1", out var scroll))
        {
            faceImage.sprite = scroll;
            faceImage.color = Color.white;
        }

        while (index < currentEvent.Count)
        {
            // With a cutscene, only gameplay is paused, so time keeps running for the cutscene.
            // While it plays, the box is hidden and the same entry is retried afterwards.
            if (cutscene != null)
            {
                SystemManager.Instance.TogglePauseGameplayOnly(true);
                if (cutscene.IsPlaying)
                {
                    ToggleHide(false);
                    while (cutscene.IsPlaying)
                    {
                        yield return null;
                    }
                    ToggleHide(true);
                    continue;
                }
            }
            else
            {
                // Without a cutscene the game is fully paused with timeScale 0, which is why the
                // reveal and the waits below use unscaled or realtime values.
                SystemManager.Instance.TogglePause(true);
            }

            string line = currentEvent[index]; // Store it as a temp variable to this scope
            // An entry with '#' that starts with no known prefix falls through and is shown as
            // text. Command branches advance index and continue without yielding, so consecutive
            // commands all run in one frame.
            if (line.Contains("#"))
            {
                // If field starts with a # we should interpret it as a command
                // so that story writers can trigger something while a text is taking place.
                if (line.IndexOf(FACE_SEPARATOR) == 0)
                {
                    var faceString = line.Substring(FACE_SEPARATOR.Length);
                    if (facesDic.TryGetValue(faceString, out var face))
                    {
                        faceImage.sprite = face;
                        faceImage.color = Color.white;
                    }
                    else if (faceString.Length <= 1)
                    {
                        // A name of zero or one character, as in a bare "F#", clears the face.
                        faceImage.sprite = null;
                        faceImage.color = Color.clear;
                    }
                    else
                    {
                        Debug.LogError("No face image found with the name: " + faceString);
                    }
                    index++;
                    continue; // Go to next iteration without waiting
                }
                else if (line.IndexOf(SOUND_SEPARATOR) == 0)
                {
                    var sfxName = line.Substring(SOUND_SEPARATOR.Length);
                    AudioManager.Instance.PlaySound(sfxName, PlayerMovement.Instance.transform.position, 1, 1);
                    index++;
                    continue;
                }
                else if (line.IndexOf(AMBIENCE_SEPARATOR) == 0)
                {
                    // A bare "A#" passes null as the name; M# below works the same way.
                    var next = line.Length != AMBIENCE_SEPARATOR.Length ? line.Substring(AMBIENCE_SEPARATOR.Length) : null;
                    AudioManager.Instance.PlayAmbienceByName(next, 1, 1, 0.25f);
                    index++;
                    continue;
                }
                else if (line.IndexOf(MUSIC_SEPARATOR) == 0)
                {
                    var next = line.Length != MUSIC_SEPARATOR.Length ? line.Substring(MUSIC_SEPARATOR.Length) : null;
                    AudioManager.Instance.PlayMusicByName(next, 1, 1, 0.25f);
                    index++;
                    continue;
                }
                else if (line.IndexOf(FADEOUT_SEPARATOR) == 0)
                {
                    blackScreen.CrossFadeAlpha(1, .5f, true);
                    index++;
                    continue;
                }
                else if (line.IndexOf(FADEIN_SEPARATOR) == 0)
                {
                    blackScreen.CrossFadeAlpha(0, .5f, true);
                    index++;
                    continue;
                }
                else if (line.IndexOf(BACKGROUND_SEPARATOR) == 0)
                {
                    var nextBG = line.Substring(BACKGROUND_SEPARATOR.Length);
                    // A bare "BG#" fades the background out instead of loading a sprite from
                    // Resources/Backgrounds.
                    if (!string.IsNullOrEmpty(nextBG))
                    {
                        background.sprite = Resources.Load<Sprite>("Backgrounds/" + nextBG);
                        background.CrossFadeAlpha(1, .5f, true);
                    }
                    else
                    {
                        background.CrossFadeAlpha(0, .5f, true);
                    }
                    index++;
                    continue;
                }
                else if (line.IndexOf(NEXT_ACTION_SEPARATOR) == 0)
                {
                    // NEXT#, LOOK#, HIDE# and UNHIDE# call the cutscene, so they need StartEvent
                    // to have been given one.
                    cutscene.PlayNext();
                    index++;
                    continue;
                }
                else if (line.IndexOf(LOOK_SEPARATOR) == 0)
                {
                    // Expects two integers, as in LOOK#3,-2, and the story waits until the
                    // cutscene's Look coroutine finishes.
                    var lookPos = line.Substring(LOOK_SEPARATOR.Length).Split(',');
                    yield return StartCoroutine(cutscene.Look(int.Parse(lookPos[0]), int.Parse(lookPos[1])));
                    index++;
                    continue;
                }
                else if (line.IndexOf(HIDE_SEPARATOR) == 0)
                {
                    var hideCharIndex = int.Parse(line.Substring(HIDE_SEPARATOR.Length));
                    cutscene.ToggleHide(hideCharIndex, true);
                    index++;
                    continue;
                }
                else if (line.IndexOf(UNHIDE_SEPARATOR) == 0)
                {
                    var unhideCharIndex = int.Parse(line.Substring(UNHIDE_SEPARATOR.Length));
                    cutscene.ToggleHide(unhideCharIndex, false);
                    index++;
                    continue;
                }
                else if (line.IndexOf(NIGHT_SEPARATOR) == 0)
                {
                    // Each NIGHT# flips the current day or night state rather than setting a fixed
                    // one.
                    DayNight.Instance.SetDayNight(!DayNight.Instance.isNight);
                    index++;
                    continue;
                }
                else if (line.IndexOf(CREDITS_SEPARATOR) == 0)
                {
                    // Credits end the coroutine here, which skips the cleanup after the loop. The
                    // flag is therefore set and the pause lifted here, before the Credits scene
                    // loads.
                    blackScreen.CrossFadeAlpha(1, .5f, true);
                    yield return new WaitForSecondsRealtime(.5f);
                    IsEventInProgress = false;
                    SystemManager.Instance.TogglePause(false);
                    SetFlag(flagSet);
                    LoadingScreen.LoadScene("Credits");
                    yield break;
                }
            }
            uiText.text = line;
            // The fraction of a full box this line fills; once t passes it, the line counts as
            // revealed. For example, 64 characters out of 256 gives 0.25.
            float perLength = (float)line.Length / maxCharacters;
            mat.SetFloat("_Filled", Mathf.Lerp(0, 1, t));
            if (t > perLength)
            {
                nextArrow.gameObject.SetActive(true);
                nextArrow.rectTransform.position += new Vector3(0, 0.4f, 0) * Mathf.Sin(Time.unscaledTime * 8);
            }

            // Skipping fades to black and hides the box, then walks the remaining entries. It
            // applies only night toggles, credits, ambience, music and hide or unhide commands,
            // and passes over faces, sounds, fades, backgrounds and cutscene moves.
            if (InputManager.Instance.GetInputDown("PAUSE") || InputManager.Instance.GetInputDown("CANCEL"))
            {
                blackScreen.CrossFadeAlpha(1, .25f, true);
                ToggleHide(false);
                yield return new WaitForSecondsRealtime(.25f);
                // Fast forward
                background.CrossFadeAlpha(0, .016f, true);
                if (cutscene != null)
                {
                    cutscene.Skip();
                }
                while (index < currentEvent.Count)
                {
                    var text = currentEvent[index];
                    // Here NIGHT# and CREDITS# match anywhere in the entry, while the other
                    // commands must be at its start.
                    if (text.Contains(NIGHT_SEPARATOR))
                    {
                        DayNight.Instance.SetDayNight(!DayNight.Instance.isNight);
                    }
                    else if (text.Contains(CREDITS_SEPARATOR))
                    {
                        blackScreen.CrossFadeAlpha(1, .5f, true);
                        yield return new WaitForSecondsRealtime(.5f);
                        IsEventInProgress = false;
                        SystemManager.Instance.TogglePause(false);
                        SetFlag(flagSet);
                        LoadingScreen.LoadScene("Credits");
                        yield break;
                    }
                    else if (text.IndexOf(AMBIENCE_SEPARATOR) == 0)
                    {
                        var next = text.Length != AMBIENCE_SEPARATOR.Length ? text.Substring(AMBIENCE_SEPARATOR.Length) : null;
                        AudioManager.Instance.PlayAmbienceByName(next, 1, .5f, .5f);
                    }
                    else if (text.IndexOf(MUSIC_SEPARATOR) == 0)
                    {
                        var next = text.Length != MUSIC_SEPARATOR.Length ? text.Substring(MUSIC_SEPARATOR.Length) : null;
                        AudioManager.Instance.PlayMusicByName(next, 1, .5f, .5f);
                    }
                    else if (text.IndexOf(HIDE_SEPARATOR) == 0)
                    {
                        var hideCharIndex = int.Parse(text.Substring(HIDE_SEPARATOR.Length));
                        cutscene.ToggleHide(hideCharIndex, true);
                    }
                    else if (text.IndexOf(UNHIDE_SEPARATOR) == 0)
                    {
                        var unhideCharIndex = int.Parse(text.Substring(UNHIDE_SEPARATOR.Length));
                        cutscene.ToggleHide(unhideCharIndex, false);
                    }
                    index++;
                }

                yield return new WaitForSecondsRealtime(1);
                blackScreen.CrossFadeAlpha(0, .5f, true);
                yield return new WaitForSecondsRealtime(1);
                break;
            }

            if (InputManager.Instance.GetInputDown("INTERACT") || InputManager.Instance.GetInputDown("ACCEPT"))
            {
                // A press before the line is revealed only completes it by setting t to 1, which
                // exceeds perLength for any line of at most maxCharacters; a second press
                // advances.
                if (t > perLength)
                {
                    index++;
                    t = 0;
                    nextArrow.rectTransform.position = orgPos;
                    nextArrow.gameObject.SetActive(false);
                    AudioManager.Instance.PlaySound("BambooHit", PlayerMovement.Instance.transform.position, 1, 1);
                }
                else
                {
                    t = 1;
                }
            }

            // t advances in real time, so the reveal keeps going while timeScale is 0.
            t += Time.unscaledDeltaTime * speed;
            yield return null;
        }

        yield return null;

        nextArrow.rectTransform.position = orgPos;
        nextArrow.gameObject.SetActive(false);
        uiText.text = string.Empty;
        gameObject.SetActive(false);
        IsEventInProgress = false;
        // TogglePause(false) ends either kind of pause, because both kinds set the same paused
        // state in SystemManager.
        SystemManager.Instance.TogglePause(false);
        // The flag is added only here or at credits, so a skipped event still sets it.
        SetFlag(flagSet);
    }
}
