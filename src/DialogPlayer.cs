/*
 * Runs an in-game dialog. Awake parses the dialog and localization text assets, Start loads the
 * skin and an avatar per character, and Play sets the current key and puts the game into the
 * dialog in-game state. While that state is active, Update turns pad, wheel and button input into
 * a choice index, runs the chosen answer's action script through ParseAction and advances the
 * dialog. OnGUI draws the box, the speaker, the line revealed a word at a time, the answers with
 * their costs, and the markers. When Dialog.Next returns false, play resumes and nbQuit counts the
 * ending.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class DialogPlayer : MonoBehaviour
{
    /// <summary>
    /// Called at the end of ParseAction, with this dialog, once an answer's actions have all been
    /// applied and none was refused for money.
    /// </summary>
    public delegate void Callback(Dialog d);

    public TextAsset dialogFile;
    public TextAsset localizationFile;
    public bool autoPlay;
    public Texture dialogMarker;

    private Localization localization;
    private Dialog dialog;
    private Dictionary<string, Texture2D> avatars = new Dictionary<string, Texture2D>();
    /// <summary>
    /// Counts how many times a dialog run by this player has ended; exposed through GetNbQuit.
    /// </summary>
    int nbQuit = 0;

    public Texture2D dialogPassIcon;

    /// <summary>
    /// True from Play until Dialog.Next reports the end; while false, Update reads no input and
    /// OnGUI draws nothing for this player.
    /// </summary>
    bool dialogActivated;

    private Callback callback = null;

    private GUISkin skin;

    /// <summary>
    /// Parsing happens in Awake, so the dialog already exists when Start reads its character keys
    /// and when other components call Play from their own Start.
    /// </summary>
    void Awake()
    {
        localization = new Localization();
        localization.LoadFromString(localizationFile.text);

        dialog = new Dialog();
        dialog.LoadFromString(dialogFile.text);
    }

    public void Play()
    {
        Play(dialog.GetFirstKey());
    }

    public void Play(string startKey)
    {
        Play(startKey, false);
    }

    /// <summary>
    /// Resets the selection and the input edge state, so a new dialog starts on the first answer
    /// and ignores an axis or click held over from the previous one; pause is forwarded to
    /// GameManager.SetDialogInGameState.
    /// </summary>
    public void Play(string startKey, bool pause)
    {
        Debug.Log("Dialog::Play " + startKey + " from " + gameObject.name);
        dialog.SetCurrentKey(startKey);
        dialogActivated = true;
        padId = 0;
        padIdMax = 2;
        click = false;
        vertical = 0;
        verticalWheel = 0;

        GameManager.SetDialogInGameState(pause);
    }

    public int GetNbQuit()
    {
        return nbQuit;
    }

    public void SetCallback(Callback c)
    {
        callback = c;
    }

    public Dialog GetDialog()
    {
        return dialog;
    }

    void Start()
    {
        // load skin
        skin = Resources.Load("GUISkins/basicTheme") as GUISkin;

        // Adds one avatar per character key. Dictionary.Add throws if a key comes back twice, and
        // a texture that fails to load leaves a null entry, which OnGUI skips.
        List<string> characters = dialog.GetAllCharacterKeys();

        foreach (string key in characters)
        {
            avatars.Add(key, Resources.Load("Textures/Avatars/" + key) as Texture2D);
        }

        // These two keys are set directly, so they share one texture whether or not they appear in
        // the character list.
        avatars["eddy"] = Resources.Load("Textures/Avatars/terry") as Texture2D;
        avatars["garry"] = Resources.Load("Textures/Avatars/terry") as Texture2D;

        if (autoPlay)
        {
            Play();
        }
    }

    /// <summary>
    /// Index of the highlighted answer, kept in the range [0, padIdMax).
    /// </summary>
    int padId = 0;

    int padIdMax = 1;

    /// <summary>
    /// vertical and verticalWheel hold last frame's raw axis values, so Update moves the selection
    /// only on the frame an axis crosses its threshold, not on every frame it is held.
    /// </summary>
    float vertical;

    float verticalWheel;

    /// <summary>
    /// True only on the frame Fire1 or Jump goes down; OnGUI passes it to Utils.PadButton.
    /// </summary>
    bool click;

    float width;

    float height;

    float f;

    /// <summary>
    /// Number of characters of the current line on screen. OnGUI grows it a word at a time; Update
    /// jumps it to the full length, or resets it to zero when the dialog advances.
    /// </summary>
    int nbLetters;

    /// <summary>
    /// Returns the cost of an answer: the first Money amount that is negative, negated. "Money -50"
    /// gives 50, while "Money 20", an unparsable amount or no Money word gives 0.
    /// </summary>
    private int ParseCost(string actions)
    {
        //KEY Money String
        char[] delimiterChars = { ' ', '\r', '\n' };
        string[] words = actions.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i < words.Length; i++)
        {

            if (words[i] == "Money")
            {
                int value = 0;
                Int32.TryParse(words[i + 1], out value);
                if (value < 0)
                {
                    return -value;
                }
            }
        }
        return 0;
    }

    /// <summary>
    /// Runs an action script word by word; a keyword that takes an argument consumes the next word
    /// through i++. It returns false only when a Money change would take the hero below zero. That
    /// stops the remaining words, skips the callback and the SaveData.dialogs entry, and leaves the
    /// dialog on its current line.
    /// </summary>
    private bool ParseAction(string actions)
    {
        string cp = actions;
        Debug.Log("action : " + cp);
        char[] delimiterChars = { ' ', '\r', '\n' };
        string[] words = cp.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i < words.Length; i++)
        {
            if (words[i] == "LoadLevel")
            {
                StoryManager.Get().LoadLevel(words[i + 1]);
                i++;
            }
            if (words[i] == "LoadSurveyURL")
            {
                Application.OpenURL("http://home.example/p/loading.html");
            }
            else if (words[i] == "MissionComplete")
            {
                SaveData.hero.MissionComplete(words[i + 1]);
                i++;
            }
            else if (words[i] == "ResetLevel" || words[i] == "UpdateLevel")
            {
                StoryManager.Get().LoadLevel(Application.loadedLevelName);
            }
            else if (words[i] == "QuitGame")
            {
                Application.Quit();
            }
            else if (words[i] == "Story")
            {
                // Story and InventoryAdd ignore keys already present, so a repeated key never
                // reaches Dictionary.Add.
                if (!SaveData.story.ContainsKey(words[i + 1]))
                {
                    SaveData.story.Add(words[i + 1], string.Empty);
                }
                i++;
            }
            else if (words[i] == "Money")
            {
                int value = 0;
                Int32.TryParse(words[i + 1], out value);
                // The balance may reach exactly zero but never go below it. With 30 money, "Money
                // -30" applies and notifies, while "Money -40" shows the not-enough notice and
                // makes ParseAction return false. A positive amount gets a leading +, and a
                // negative one keeps its minus sign.
                if (SaveData.hero.money + value >= 0)
                {
                    SaveData.hero.money += value;
                    NotificationManager.Get().AddNotif(localization.GetLine("money")
                                                       + ((value > 0) ? " +" : " ")
                                                       + value.ToString("#"));
                }
                else
                {
                    NotificationManager.Get().AddNotif(localization.GetLine("notEnoughMoney"));
                    return false;
                }
                i++;
            }
            else if (words[i] == "Hint")
            {
                NotificationManager.Get().SetHint(localization.GetLine(words[i + 1]));
                i++;
            }
            else if (words[i] == "ClearHint")
            {
                NotificationManager.Get().ClearHint();
            }
            else if (words[i] == "Help")
            {
                NotificationManager.Get().SetHelp(words[i + 1]);
                i++;
            }
            else if (words[i] == "ClearHelp")
            {
                NotificationManager.Get().ClearHelp();
            }
            else if (words[i] == "EnableMission")
            {
                SaveData.hero.EnableMission(words[i + 1]);
                i++;
            }
            else if (words[i] == "InventoryRemove")
            {
                // Removing an item the player does not hold does nothing.
                if (SaveData.inventory.ContainsKey(words[i + 1]))
                {
                    SaveData.inventory.Remove(words[i + 1]);
                }
                i++;
            }
            else if (words[i] == "InventoryAdd")
            {
                if (!SaveData.inventory.ContainsKey(words[i + 1]))
                {
                    SaveData.inventory.Add(words[i + 1], string.Empty);
                }
                i++;
            }
            else if (words[i] == "EnableItem")
            {
                SaveData.hero.EnableItem(words[i + 1]);
                i++;
            }
        }
        if (callback != null)
        {
            callback(dialog);
        }



        // Records the key of the line whose answer was just applied, before Dialog.Next moves on;
        // ImportantStuff reads these keys to stop its effect.
        if (!SaveData.dialogs.ContainsKey(dialog.GetCurrentKey()))
        {
            SaveData.dialogs.Add(dialog.GetCurrentKey(), "Said");
        }

        return true;
    }

    void Update()
    {
        // update selection
        if (GameManager.GetGameState() != GameManager.GameState.Game) return;
        if (GameManager.GetInGameState() != GameManager.InGameState.Dialog) return;

        if (!dialogActivated) return;

        padIdMax = dialog.GetAnswersCount();
        // With no answers, the single implicit choice is index 0; a padIdMax of 1 also keeps the
        // modulo below from dividing by zero.
        if (padIdMax == 0) padIdMax = 1; // here you can write something like "click to continue"

        // Edge detection: the selection moves only when the axis passes 0.5 on this frame after
        // not doing so on the last one. Up decrements and down increments, and the wheel behaves
        // the same way around zero.
        if (Input.GetAxisRaw("Vertical") > 0.5f && vertical <= 0.5f)
        {
            padId--;
        }
        if (Input.GetAxisRaw("Vertical") < -0.5f && vertical >= -0.5f)
        {
            padId++;
        }

        if (Input.GetAxisRaw("Mouse ScrollWheel") > 0f && verticalWheel <= 0f)
        {
            padId--;
        }
        if (Input.GetAxisRaw("Mouse ScrollWheel") < 0f && verticalWheel >= 0f)
        {
            padId++;
        }
        // Wrap-around: going up from 0 gives -1, which becomes the last answer; going past the end
        // wraps through the modulo, so with 3 answers padId 3 becomes 0.
        if (padId < 0)
        {
            padId = padIdMax - 1;
        }
        padId = padId % padIdMax;

        vertical = Input.GetAxisRaw("Vertical");
        verticalWheel = Input.GetAxisRaw("Mouse ScrollWheel");

        click = Input.GetButtonDown("Fire1") || Input.GetButtonDown("Jump");



        if (GameManager.GetGameState() == GameManager.GameState.Game
            && GameManager.GetInGameState() == GameManager.InGameState.Dialog
            && dialogActivated && click)
        {
            // With zero or one answer, the first click completes the revealed text and the next
            // runs answer 0's actions and advances; the ParseAction result is not checked on this
            // path.
            if (dialog.GetAnswersCount() <= 1)
            {
                string str = localization.GetLine(dialog.GetLineKey(), PlayerPrefs.GetInt("Language"));
                if (nbLetters < (str).Length)
                {
                    nbLetters = str.Length;
                }
                else
                {
                    nbLetters = 0;
                    ParseAction(dialog.GetAction(0));
                    Debug.Log("After ParseAction");
                    // Next returning false means there is no following line, so the main camera
                    // becomes active again, play resumes and nbQuit increments.
                    if (!dialog.Next(0))
                    {
                        Utils.SetActiveCamera(GameObject.FindGameObjectWithTag("MainCamera").camera);
                        dialogActivated = false;
                        GameManager.SetPlayInGameState();
                        nbQuit++;
                        Debug.Log("Quit dialog from " + gameObject.name);
                    }
                }
            }
            else
            {
                // With several answers, the highlighted one is applied. If its actions are refused
                // for lack of money, the dialog stays on this line and the revealed text is kept.
                if (ParseAction(dialog.GetAction(padId)))
                {
                    nbLetters = 0;
                    Debug.Log("After ParseAction");
                    if (!dialog.Next(padId))
                    {
                        Utils.SetActiveCamera(GameObject.FindGameObjectWithTag("MainCamera").camera);
                        dialogActivated = false;
                        GameManager.SetPlayInGameState();
                        nbQuit++;
                        Debug.Log("Quit dialog from " + gameObject.name);
                    }
                    Debug.Log("Answer " + padId);
                }

            }
        }

    }

    private string ParseLine(string line)
    {
        return line;
    }


    void OnGUI()
    {
        if (GameManager.GetGameState() != GameManager.GameState.Game)
        {
            return;
        }

        if (GameManager.GetInGameState() == GameManager.InGameState.Dialog && dialogActivated)
        {



            width = Screen.width;
            height = Screen.height;
            f = MasterManager.fontFactor * Screen.height;
            GUI.depth = 10;
            GUI.skin = skin;

            int nbChoices = dialog.GetAnswersCount();
            float correctionHeight = 0;
            // Past two answers, the box grows upward by one answer row for each extra answer. With
            // 4 answers on a 900 px tall screen, correctionHeight is 2 * .18 * 300 = 108 px.
            if (nbChoices > 2) correctionHeight = (nbChoices - 2) * .18f * height / 3f;


            // The box spans the middle half of the screen width over the bottom third, raised by
            // correctionHeight; the labels start at 40% of the width, which leaves room for the
            // avatar on the left.
            Rect dialogBox = new Rect(.25f * width, 2f * height / 3f - correctionHeight, .5f * width, height / 3f + correctionHeight - .01f * width);
            Rect dialogLabel = new Rect(.4f * width, 2.3f * height / 3f - correctionHeight, .34f * width, height / 3f - .01f * width);
            Rect speakerLabel = new Rect(.4f * width, 2f * height / 3f - correctionHeight + .01f * width, .34f * width, height / 3f);

            GUI.Box(dialogBox, "");

            Texture2D avatar = null;
            if (dialog.GetCharacter() != string.Empty)
            {
                // The character key must be in avatars, which Start fills from the dialog's
                // character keys; an empty character means no avatar is drawn.
                avatar = avatars[dialog.GetCharacter()];
            }

            if (avatar != null)
            {
                Rect avatarBox = new Rect(.25f * width, 2f * height / 3f + .01f * width, .15f * width, height / 3f - .02f * width);
                GUI.DrawTexture(avatarBox, avatar, ScaleMode.ScaleToFit);
            }

            // Font sizes scale with screen height through f, so 30 * f is the same fraction of the
            // screen at every resolution.
            skin.label.fontSize = (int)(30 * f);

            string character = localization.GetLine(dialog.GetCharacter(), PlayerPrefs.GetInt("Language"));

            skin.label.normal.textColor = Color.yellow;
            GUI.Label(speakerLabel, (character));

            string str = localization.GetLine(dialog.GetLineKey(), PlayerPrefs.GetInt("Language"));
            skin.label.normal.textColor = Color.white;

            // Reveals the line a word at a time: each OnGUI call steps at least one character and
            // then runs on to the next space. "Hi there" shows "Hi", then "Hi there". OnGUI can
            // run several times a frame, so the pace follows GUI events rather than frames.
            nbLetters++;
            while (nbLetters < (str).Length && str[nbLetters] != ' ')
            {
                nbLetters++;
            }

            // The increment can carry nbLetters past the end, for example when the line is already
            // complete or the new line is shorter; the clamp keeps Substring in range.
            nbLetters = Mathf.Clamp(nbLetters, 0, str.Length);

            GUI.Label(dialogLabel, (str).Substring(0, nbLetters));





            skin.GetStyle("dialogLine").fontSize = (int)(30 * f);
            skin.GetStyle("dialogMoney").fontSize = (int)(30 * f);


            skin.GetStyle("PadButton").fontSize = (int)(30 * f);
            skin.GetStyle("PadHoverButton").fontSize = (int)(30 * f);


            skin.GetStyle("PadButton").alignment = TextAnchor.MiddleLeft;
            skin.GetStyle("PadHoverButton").alignment = TextAnchor.MiddleLeft;

            // Each answer is a pad button on its own row, .18 of a third of the screen below the
            // previous one. An answer whose action costs money shows the cost with the money icon
            // at the row's right edge, tinted green on the highlighted row.
            for (int i = 0; i < dialog.GetAnswersCount(); i++)
            {
                string txt = localization.GetLine(dialog.GetAnswerKey(i), PlayerPrefs.GetInt("Language"));
                int cost = ParseCost(dialog.GetAction(i));
                Utils.PadButton(new Rect(.4f * width, 2.6f * height / 3f - correctionHeight + i * .18f * height / 3f, .27f * width, .14f * height / 3f),
                                txt, i, padId, click);
                if (cost > 0)
                {
                    string line = "" + cost;
                    if (i == padId) GUI.color = new Color(99f / 255f, 212f / 255f, 66f / 255f);
                    GUI.Button(new Rect(.4f * width, 2.6f * height / 3f - correctionHeight + i * .18f * height / 3f, .27f * width - .14f * height / 3f, .14f * height / 3f), line, skin.GetStyle("dialogMoney"));
                    GUI.DrawTexture(new Rect(.67f * width - .14f * height / 3f, 2.6f * height / 3f - correctionHeight + i * .18f * height / 3f, .14f * height / 3f, .14f * height / 3f),
                                    HUDManager.Get().moneyIcon);
                    GUI.color = Color.white;
                }
            }

            // When there are answers, an arrow bobbing once a second to the left of the
            // highlighted row and a pulsing pass icon to its right mark the choice. When there are
            // none, only the pulsing icon shows near the bottom right. The pulse scales the icon
            // between 90% and 100% and offsets it by half the shrink, so it stays centered.
            if (dialog.GetAnswersCount() > 0)
            {
                float sin = Mathf.Sin(Time.time * 2 * Mathf.PI);
                // dialogLeftArrow
                Rect dialogLeftArrow = new Rect(.4f * width - .18f * height / 3f + sin * .02f * height / 3f, 2.6f * height / 3f - correctionHeight + padId * .18f * height / 3f, .14f * height / 3f, .14f * height / 3f);
                GUI.DrawTexture(dialogLeftArrow, dialogMarker);

                sin = Mathf.Sin(Time.time * 2 * Mathf.PI) / 20 + 0.95f;

                Rect iconRect = new Rect(.67f * width + .04f * height / 3f + .07f * height / 3f * (1 - sin),
                                         2.6f * height / 3f - correctionHeight + padId * .18f * height / 3f + .07f * height / 3f * (1 - sin),
                                         .14f * height / 3f * sin, .14f * height / 3f * sin);

                GUI.DrawTexture(iconRect, dialogPassIcon);
            }
            else
            {
                float sin = Mathf.Sin(Time.time * 2 * Mathf.PI) / 20 + 0.95f;

                Rect iconRect = new Rect(.68f * width + .025f * width * (1 - sin),
                                                       height - .07f * width + .025f * width * (1 - sin),
                                                       .05f * width * sin, .05f * width * sin);

                GUI.DrawTexture(iconRect, dialogPassIcon);
            }

        }


        // Centered alignment is restored on every OnGUI call, even outside a dialog, so the left
        // alignment set above does not stay on the skin's styles for later drawing.
        skin.GetStyle("PadButton").alignment = TextAnchor.MiddleCenter;
        skin.GetStyle("PadHoverButton").alignment = TextAnchor.MiddleCenter;

    }


}
