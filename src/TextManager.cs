/*
 * Chooses the UI language once and serves menu strings in that language from a text file of
 * semicolon-separated lines. The language comes from Steam's game language when it is set,
 * otherwise from the system language, and defaults to English. Because currentLanguage is static,
 * a language already chosen is kept. Start both picks the language and loads the table, so the
 * lookups need Start to have run first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Steamworks;

public class TextManager : MonoBehaviour
{
    public enum Language
    {
        None = -1,
        Spanish,
        English,
        Total
    }

    public static readonly char NEXT = ';';

    public static Language currentLanguage = Language.None;

    public TextAsset menuTextFile;

    public Language overrideLanguage;

    private Dictionary<string, List<string>> menuTexts;

    public static TextManager Instance { get; private set; }

    private void Awake()
    {
        if (Instance != null)
        {
            // Removes only this component and leaves its game object in place.
            Destroy(this);
            return;
        }


    }

    // Start is called before the first frame update
    void Start()
    {
        string systemLanguage = Application.systemLanguage.ToString();
        string steamLanguage = SteamApps.GetCurrentGameLanguage();
        if (!string.IsNullOrEmpty(steamLanguage))
        {
            systemLanguage = steamLanguage;
        }
        if (currentLanguage == Language.None)
        {
            // Matches on lowercase names, so "spanish" from the store and "Spanish" from the
            // system both pick Spanish.
            for (int i = 0; i < (int)Language.Total; i++)
            {
                if (systemLanguage.ToLower().Contains(((Language)i).ToString().ToLower()))
                {
                    currentLanguage = (Language)i;
                    break;
                }
            }
        }
        if (currentLanguage == Language.None)
        {
            currentLanguage = Language.English;
        }

        Instance = this;
        // Each line holds an ID and then one text per language in enum order: "PLAY;Jugar;Play"
        // gives Jugar for Spanish and Play for English.
        string[] textLines = menuTextFile.text.Split('\n');
        menuTexts = new Dictionary<string, List<string>>();
        for (int i = 0; i < textLines.Length; i++)
        {
            // A line saved with Windows line endings keeps no carriage return.
            string textLine = textLines[i].TrimEnd('\r');
            if (textLine == string.Empty)
            {
                continue;
            }
            // A non-empty line with no semicolon makes Substring throw, and a repeated ID makes
            // Add throw.
            int firstNext = textLine.IndexOf(NEXT);
            string ID = textLine.Substring(0, firstNext);
            string texts = textLine.Substring(firstNext + 1);
            menuTexts.Add(ID, new List<string>(texts.Split(NEXT)));
        }
    }

    public string GetMenuText(string ID)
    {
        if (menuTexts.ContainsKey(ID))
        {
            // Indexes by the language's enum value, so every line needs a text for each language
            // up to the current one.
            return menuTexts[ID][(int)currentLanguage];
        }
        // A missing ID is logged and returns null; TryGetMenuText does the same lookup without
        // logging.
        Debug.LogError("Menu Text not found: " + ID);
        return null;
    }

    public bool TryGetMenuText(string ID, out string s)
    {
        List<string> texts = null;

        if (menuTexts.TryGetValue(ID, out texts))
        {
            s = texts[(int)currentLanguage];
            return true;
        }
        s = null;
        return false;
    }

    public string GetLanguageExtension()
    {
        switch (currentLanguage)
        {
            case Language.Spanish:

                return "es";
            case Language.English:

                return "en";

            default:

                return "en";
        }

    }
}
