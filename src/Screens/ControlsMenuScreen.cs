/*
 * Lets two players rebind seven keyboard actions each by choosing a menu entry and then pressing a
 * key. Selecting an entry marks it highlighted and shows "??" as its key. HandleInput forwards
 * menu key presses for the selected entry to OnMenuPress, and each entry's MenuPress handler calls
 * setKey to read the keyboard, then tryToAssignKeyOrButton to parse the label back into a Keys
 * value stored in the matching Global binding. The static strings hold what each label shows, and
 * SetMenuEntryText rebuilds every label after each change. A Back entry calls OnCancel.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System;
using CurseOfTheCrescentIsleDX.ScreenManagerGroup;
using CurseOfTheCrescentIsleDX.Common;

namespace CurseOfTheCrescentIsleDX.Screens
{
    class ControlsMenuScreen : MenuScreen
    {
        /// <summary>
        /// Player 1 entries, drawn in the left column at x = 10.
        /// </summary>
        MenuEntry pickupGrabTextMenuEntry;
        MenuEntry throwReleaseMenuEntry;
        MenuEntry jumpMenuEntry;
        MenuEntry moveLeftMenuEntry;
        MenuEntry moveRightMenuEntry;
        MenuEntry moveUpMenuEntry;
        MenuEntry moveDownMenuEntry;

        /// <summary>
        /// Player 2 entries, drawn at x = 160 on the same rows as player 1.
        /// </summary>
        MenuEntry pickupGrabTextMenuEntry2;
        MenuEntry throwReleaseMenuEntry2;        
        MenuEntry jumpMenuEntry2;
        MenuEntry moveLeftMenuEntry2;
        MenuEntry moveRightMenuEntry2;
        MenuEntry moveUpMenuEntry2;
        MenuEntry moveDownMenuEntry2;

        /// <summary>
        /// These are static, so they outlive any one screen. They start as the names of the Global
        /// player 1 keys when the class is first used, and a new screen shows whatever was last
        /// displayed, including "??" for an entry left waiting.
        /// </summary>
        static public string pickupCurrentKey = Global.pickupKeyPlayer1.ToString();
        static public string throwReleaseCurrentKey = Global.throwKeyPlayer1.ToString();
        static public string jumpCurrentKey = Global.jumpKeyPlayer1.ToString();
        static public string moveLeftKey = Global.leftKeyPlayer1.ToString();
        static public string moveRightKey = Global.rightKeyPlayer1.ToString();
        static public string moveUpKey = Global.upKeyPlayer1.ToString();
        static public string moveDownKey = Global.downKeyPlayer1.ToString();

        /// <summary>
        /// Player 2 counterparts, kept and shown the same way as player 1's.
        /// </summary>
        static public string pickupCurrentKey2 = Global.pickupKeyPlayer2.ToString();
        static public string throwReleaseCurrentKey2 = Global.throwKeyPlayer2.ToString();
        static public string jumpCurrentKey2 = Global.jumpKeyPlayer2.ToString();
        static public string moveLeftKey2 = Global.leftKeyPlayer2.ToString();
        static public string moveRightKey2 = Global.rightKeyPlayer2.ToString();
        static public string moveUpKey2 = Global.upKeyPlayer2.ToString();
        static public string moveDownKey2 = Global.downKeyPlayer2.ToString();

        /// <summary>
        /// Placeholder shown in a label while its entry waits for a key. It never parses as a Keys
        /// name, so tryToAssignKeyOrButton leaves the binding alone until setKey replaces it with a
        /// real key name.
        /// </summary>
        private string pressAKey = "??";

        /// <summary>
        /// Rows are 15 pixels apart, from y = 10 for pick up to y = 100 for move down, in both
        /// columns. Entries start with empty text and SetMenuEntryText fills them, so it has to run
        /// after all fourteen exist. Each action gets a Selected handler that starts the wait and a
        /// MenuPress handler that takes the key. MenuEntries receives player 1's seven, then player
        /// 2's seven, then Back.
        /// </summary>
        public ControlsMenuScreen() : base("")
        {
            pickupGrabTextMenuEntry = new MenuEntry(string.Empty, new Vector2(10,10));
            throwReleaseMenuEntry = new MenuEntry(string.Empty, new Vector2(10, 25));
            jumpMenuEntry = new MenuEntry(string.Empty, new Vector2(10, 40));
            moveLeftMenuEntry = new MenuEntry(string.Empty, new Vector2(10, 55));
            moveRightMenuEntry = new MenuEntry(string.Empty, new Vector2(10, 70));
            moveUpMenuEntry = new MenuEntry(string.Empty, new Vector2(10, 85));
            moveDownMenuEntry = new MenuEntry(string.Empty, new Vector2(10, 100));

            pickupGrabTextMenuEntry2 = new MenuEntry(string.Empty, new Vector2(160, 10));
            throwReleaseMenuEntry2 = new MenuEntry(string.Empty, new Vector2(160, 25));
            jumpMenuEntry2 = new MenuEntry(string.Empty, new Vector2(160, 40));
            moveLeftMenuEntry2 = new MenuEntry(string.Empty, new Vector2(160, 55));
            moveRightMenuEntry2 = new MenuEntry(string.Empty, new Vector2(160, 70));
            moveUpMenuEntry2 = new MenuEntry(string.Empty, new Vector2(160, 85));
            moveDownMenuEntry2 = new MenuEntry(string.Empty, new Vector2(160, 100));            

            SetMenuEntryText();

            MenuEntry back = new MenuEntry("Back", new Vector2(200, 150));

            pickupGrabTextMenuEntry.Selected += pickupRunAdvanceTextEntrySelected;
            throwReleaseMenuEntry.Selected += throwEntrySelected;
            jumpMenuEntry.Selected += jumpEntrySelected;
            moveLeftMenuEntry.Selected += moveLeftEntrySelected;
            moveRightMenuEntry.Selected += moveRightEntrySelected;
            moveUpMenuEntry.Selected += moveUpEntrySelected;
            moveDownMenuEntry.Selected += moveDownEntrySelected;

            pickupGrabTextMenuEntry2.Selected += pickupRunAdvanceTextEntrySelected2;
            throwReleaseMenuEntry2.Selected += throwEntrySelected2;
            jumpMenuEntry2.Selected += jumpEntrySelected2;
            moveLeftMenuEntry2.Selected += moveLeftEntrySelected2;
            moveRightMenuEntry2.Selected += moveRightEntrySelected2;
            moveUpMenuEntry2.Selected += moveUpEntrySelected2;
            moveDownMenuEntry2.Selected += moveDownEntrySelected2;

            pickupGrabTextMenuEntry.MenuPress += pickupRunAdvanceTextMenuPress;
            throwReleaseMenuEntry.MenuPress += throwEntryMenuPress;
            jumpMenuEntry.MenuPress += jumpEntryMenuPress;
            moveLeftMenuEntry.MenuPress += moveLeftEntryMenuPress;
            moveRightMenuEntry.MenuPress += moveRightEntryMenuPress;
            moveUpMenuEntry.MenuPress += moveUpEntryMenuPress;
            moveDownMenuEntry.MenuPress += moveDownEntryMenuPress;

            pickupGrabTextMenuEntry2.MenuPress += pickupRunAdvanceTextMenuPress2;
            throwReleaseMenuEntry2.MenuPress += throwEntryMenuPress2;
            jumpMenuEntry2.MenuPress += jumpEntryMenuPress2;
            moveLeftMenuEntry2.MenuPress += moveLeftEntryMenuPress2;
            moveRightMenuEntry2.MenuPress += moveRightEntryMenuPress2;
            moveUpMenuEntry2.MenuPress += moveUpEntryMenuPress2;
            moveDownMenuEntry2.MenuPress += moveDownEntryMenuPress2;

            back.Selected += OnCancel;

            MenuEntries.Add(pickupGrabTextMenuEntry);
            MenuEntries.Add(throwReleaseMenuEntry);
            MenuEntries.Add(jumpMenuEntry);
            MenuEntries.Add(moveLeftMenuEntry);
            MenuEntries.Add(moveRightMenuEntry);
            MenuEntries.Add(moveUpMenuEntry);
            MenuEntries.Add(moveDownMenuEntry);

            MenuEntries.Add(pickupGrabTextMenuEntry2);
            MenuEntries.Add(throwReleaseMenuEntry2);
            MenuEntries.Add(jumpMenuEntry2);
            MenuEntries.Add(moveLeftMenuEntry2);
            MenuEntries.Add(moveRightMenuEntry2);
            MenuEntries.Add(moveUpMenuEntry2);
            MenuEntries.Add(moveDownMenuEntry2);

            MenuEntries.Add(back);

        }

        /// <summary>
        /// Labels follow the pattern "&lt;player&gt;-&lt;action&gt;: &lt;key&gt;", and purify
        /// depends on the colon to cut the key name back out. For example, "2-Jump: Space" gives
        /// "Space".
        /// </summary>
        void SetMenuEntryText()
        {
            pickupGrabTextMenuEntry.Text = "1-Pick up/Grab: " + pickupCurrentKey;
            throwReleaseMenuEntry.Text = "1-Throw: " + throwReleaseCurrentKey;
            jumpMenuEntry.Text = "1-Jump: " + jumpCurrentKey;
            moveLeftMenuEntry.Text = "1-Move Left: " + moveLeftKey;
            moveRightMenuEntry.Text = "1-Move Right: " + moveRightKey;
            moveUpMenuEntry.Text = "1-Move Up: " + moveUpKey;
            moveDownMenuEntry.Text = "1-Move Down: " + moveDownKey;

            pickupGrabTextMenuEntry2.Text = "2-Pick up/Grab: " + pickupCurrentKey2;
            throwReleaseMenuEntry2.Text = "2-Throw: " + throwReleaseCurrentKey2;
            jumpMenuEntry2.Text = "2-Jump: " + jumpCurrentKey2;
            moveLeftMenuEntry2.Text = "2-Move Left: " + moveLeftKey2;
            moveRightMenuEntry2.Text = "2-Move Right: " + moveRightKey2;
            moveUpMenuEntry2.Text = "2-Move Up: " + moveUpKey2;
            moveDownMenuEntry2.Text = "2-Move Down: " + moveDownKey2;
        }

        /// <summary>
        /// After the base menu handling, a menu key press passes the selected entry and the
        /// pressing player to OnMenuPress.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            base.HandleInput(input);
            PlayerIndex playerIndex;
            if (input.IsMenuKeyPress(ControllingPlayer, out playerIndex) != null)
                OnMenuPress(selectedEntry, playerIndex);
        }

        /// <summary>
        /// Returns the trimmed text after the first colon. With no colon, IndexOf gives -1, so the
        /// start index becomes 0 and the whole text comes back trimmed.
        /// </summary>
        private string purify(string entryText)
        {
            return entryText.Substring(entryText.IndexOf(":") + 1).Trim();
        }

        /// <summary>
        /// Acts only while the entry is highlighted, which means after its Selected handler has
        /// run. When at least one key is down, it checks the first pressed key of a second keyboard
        /// read. If that key is Enter, nothing changes and the entry keeps waiting. Otherwise the
        /// first pressed key from a fresh read becomes the displayed name, the highlight is cleared
        /// and all labels are rebuilt. CurrentKey is passed by ref, so the action's static string
        /// is the one written.
        /// </summary>
        private void setKey(MenuEntry mnu, ref string CurrentKey)
        {
            if (mnu.isHighlighted)
            {
                KeyboardState firstRead = Keyboard.GetState();
                if ((firstRead.GetPressedKeys()).Length > 0)
                {
                    KeyboardState secondRead = Keyboard.GetState();

                    if ((secondRead.GetPressedKeys().GetValue(0)).ToString() != "Enter")
                    {
                        CurrentKey = (Keyboard.GetState().GetPressedKeys().GetValue(0)).ToString();
                        mnu.isHighlighted = false;
                        SetMenuEntryText();
                    }
                }
            }
        }
        /// <summary>
        /// setKey runs first so the label already holds the new key name when it is parsed.
        /// Example: after selecting, the label reads "1-Pick up/Grab: ??". Pressing Space turns it
        /// into "1-Pick up/Grab: Space", which parses to Keys.Space and is stored in
        /// Global.pickupKeyPlayer1. If the entry is not highlighted, the label shows the current
        /// binding, so assigning it again changes nothing.
        /// </summary>
        void pickupRunAdvanceTextMenuPress(object sender, PlayerIndexEventArgs e)
        {
            setKey(pickupGrabTextMenuEntry, ref pickupCurrentKey);
            tryToAssignKeyOrButton(pickupGrabTextMenuEntry.Text, ref Global.pickupKeyPlayer1);

        }

        /// <summary>
        /// Labels hold names produced by Keys.ToString, which are enum names, so Enum.TryParse
        /// turns such a name back into the same key.
        /// </summary>
        private void tryToAssignKeyOrButton(string entryText, ref Keys keys)
        {
            // If parsing fails, for example while the label still shows "??", the Global binding
            // passed by ref keeps its key; only a parsed key replaces it.
            Keys parsed;
            if (Enum.TryParse<Keys>(purify(entryText), out parsed))
                keys = parsed;
        }

        /// <summary>
        /// Same two steps, applied to player 1's throw binding.
        /// </summary>
        void throwEntryMenuPress(object sender, PlayerIndexEventArgs e)
        {
            setKey(throwReleaseMenuEntry, ref throwReleaseCurrentKey);
            tryToAssignKeyOrButton(throwReleaseMenuEntry.Text, ref Global.throwKeyPlayer1);

        }

        /// <summary>
        /// Same two steps, applied to player 1's jump binding.
        /// </summary>
        void jumpEntryMenuPress(object sender, PlayerIndexEventArgs e)
        {
            setKey(jumpMenuEntry, ref jumpCurrentKey);
            tryToAssignKeyOrButton(jumpMenuEntry.Text, ref Global.jumpKeyPlayer1);
        }
        /// <summary>
        /// Same two steps, applied to player 1's move left binding.
        /// </summary>
        void moveLeftEntryMenuPress(object sender, PlayerIndexEventArgs e)
        {
            setKey(moveLeftMenuEntry, ref moveLeftKey);
            tryToAssignKeyOrButton(moveLeftMenuEntry.Text, ref Global.leftKeyPlayer1);

        }
        /// <summary>
        /// Same two steps, applied to player 1's move right binding.
        /// </summary>
        void moveRightEntryMenuPress(object sender, PlayerIndexEventArgs e)
        {
            setKey(moveRightMenuEntry, ref moveRightKey);
            tryToAssignKeyOrButton(moveRightMenuEntry.Text, ref Global.rightKeyPlayer1);
        }
        /// <summary>
        /// Same two steps, applied to player 1's move down binding.
        /// </summary>
        void moveDownEntryMenuPress(object sender, PlayerIndexEventArgs e)
        {
            setKey(moveDownMenuEntry, ref moveDownKey);
            tryToAssignKeyOrButton(moveDownMenuEntry.Text, ref Global.downKeyPlayer1);

        }
        /// <summary>
        /// Same two steps, applied to player 1's move up binding.
        /// </summary>
        void moveUpEntryMenuPress(object sender, PlayerIndexEventArgs e)
        {
            setKey(moveUpMenuEntry, ref moveUpKey);
            tryToAssignKeyOrButton(moveUpMenuEntry.Text, ref Global.upKeyPlayer1);

        }
        /// <summary>
        /// Starts the wait for a key. The highlight lets setKey act on a later menu press, and the
        /// label switches to "??" while the Global binding keeps its old key.
        /// </summary>
        void jumpEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            jumpMenuEntry.isHighlighted = true;
            jumpCurrentKey = pressAKey;
            SetMenuEntryText();
        }
        /// <summary>
        /// Starts the wait for player 1's move down key, the same way as for jump.
        /// </summary>
        void moveDownEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            moveDownMenuEntry.isHighlighted = true;
            moveDownKey = pressAKey;
            SetMenuEntryText();
        }
        /// <summary>
        /// Starts the wait for player 1's move up key.
        /// </summary>
        void moveUpEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            moveUpMenuEntry.isHighlighted = true;
            moveUpKey = pressAKey;
            SetMenuEntryText();
        }
        /// <summary>
        /// Starts the wait for player 1's move right key.
        /// </summary>
        void moveRightEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            moveRightMenuEntry.isHighlighted = true;
            moveRightKey = pressAKey;
            SetMenuEntryText();
        }
        /// <summary>
        /// Starts the wait for player 1's move left key.
        /// </summary>
        void moveLeftEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            moveLeftMenuEntry.isHighlighted = true;
            moveLeftKey = pressAKey;
            SetMenuEntryText();
        }
        /// <summary>
        /// Starts the wait for player 1's throw key.
        /// </summary>
        void throwEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            throwReleaseMenuEntry.isHighlighted = true;
            throwReleaseCurrentKey = pressAKey;
            SetMenuEntryText();
        }
        /// <summary>
        /// Starts the wait for player 1's pick up key, which is the first row of the left column.
        /// </summary>
        void pickupRunAdvanceTextEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            pickupGrabTextMenuEntry.isHighlighted = true;
            pickupCurrentKey = pressAKey;
            SetMenuEntryText();
        }

        /// <summary>
        /// Player 2 MenuPress handlers repeat player 1's steps but write the player 2 strings and
        /// Global bindings, so the two players' keys are stored separately.
        /// </summary>
        void pickupRunAdvanceTextMenuPress2(object sender, PlayerIndexEventArgs e)
        {
            setKey(pickupGrabTextMenuEntry2, ref pickupCurrentKey2);
            tryToAssignKeyOrButton(pickupGrabTextMenuEntry2.Text, ref Global.pickupKeyPlayer2);
        }

        /// <summary>
        /// Same two steps, applied to player 2's throw binding.
        /// </summary>
        void throwEntryMenuPress2(object sender, PlayerIndexEventArgs e)
        {
            setKey(throwReleaseMenuEntry2, ref throwReleaseCurrentKey2);
            tryToAssignKeyOrButton(throwReleaseMenuEntry2.Text, ref Global.throwKeyPlayer2);
        }

        /// <summary>
        /// Same two steps, applied to player 2's jump binding.
        /// </summary>
        void jumpEntryMenuPress2(object sender, PlayerIndexEventArgs e)
        {
            setKey(jumpMenuEntry2, ref jumpCurrentKey2);
            tryToAssignKeyOrButton(jumpMenuEntry2.Text, ref Global.jumpKeyPlayer2);
        }
        /// <summary>
        /// Same two steps, applied to player 2's move left binding.
        /// </summary>
        void moveLeftEntryMenuPress2(object sender, PlayerIndexEventArgs e)
        {
            setKey(moveLeftMenuEntry2, ref moveLeftKey2);
            tryToAssignKeyOrButton(moveLeftMenuEntry2.Text, ref Global.leftKeyPlayer2);
        }
        /// <summary>
        /// Same two steps, applied to player 2's move right binding.
        /// </summary>
        void moveRightEntryMenuPress2(object sender, PlayerIndexEventArgs e)
        {
            setKey(moveRightMenuEntry2, ref moveRightKey2);
            tryToAssignKeyOrButton(moveRightMenuEntry2.Text, ref Global.rightKeyPlayer2);
        }
        /// <summary>
        /// Same two steps, applied to player 2's move down binding.
        /// </summary>
        void moveDownEntryMenuPress2(object sender, PlayerIndexEventArgs e)
        {
            setKey(moveDownMenuEntry2, ref moveDownKey2);
            tryToAssignKeyOrButton(moveDownMenuEntry2.Text, ref Global.downKeyPlayer2);

        }
        /// <summary>
        /// Same two steps, applied to player 2's move up binding.
        /// </summary>
        void moveUpEntryMenuPress2(object sender, PlayerIndexEventArgs e)
        {
            setKey(moveUpMenuEntry2, ref moveUpKey2);
            tryToAssignKeyOrButton(moveUpMenuEntry2.Text, ref Global.upKeyPlayer2);
        }
        /// <summary>
        /// Player 2 Selected handlers mark only their own entry. Highlights on other entries are
        /// not cleared, so several entries can wait at once, and each takes a key only when its own
        /// MenuPress handler runs.
        /// </summary>
        void jumpEntrySelected2(object sender, PlayerIndexEventArgs e)
        {
            jumpMenuEntry2.isHighlighted = true;
            jumpCurrentKey2 = pressAKey;
            SetMenuEntryText();
        }
        /// <summary>
        /// Starts the wait for player 2's move down key.
        /// </summary>
        void moveDownEntrySelected2(object sender, PlayerIndexEventArgs e)
        {
            moveDownMenuEntry2.isHighlighted = true;
            moveDownKey2 = pressAKey;
            SetMenuEntryText();
        }
        /// <summary>
        /// Starts the wait for player 2's move up key.
        /// </summary>
        void moveUpEntrySelected2(object sender, PlayerIndexEventArgs e)
        {
            moveUpMenuEntry2.isHighlighted = true;
            moveUpKey2 = pressAKey;
            SetMenuEntryText();
        }
        /// <summary>
        /// Starts the wait for player 2's move right key.
        /// </summary>
        void moveRightEntrySelected2(object sender, PlayerIndexEventArgs e)
        {
            moveRightMenuEntry2.isHighlighted = true;
            moveRightKey2 = pressAKey;
            SetMenuEntryText();
        }
        /// <summary>
        /// Starts the wait for player 2's move left key.
        /// </summary>
        void moveLeftEntrySelected2(object sender, PlayerIndexEventArgs e)
        {
            moveLeftMenuEntry2.isHighlighted = true;
            moveLeftKey2 = pressAKey;
            SetMenuEntryText();
        }
        /// <summary>
        /// Starts the wait for player 2's throw key.
        /// </summary>
        void throwEntrySelected2(object sender, PlayerIndexEventArgs e)
        {
            throwReleaseMenuEntry2.isHighlighted = true;
            throwReleaseCurrentKey2 = pressAKey;
            SetMenuEntryText();
        }
        /// <summary>
        /// Starts the wait for player 2's pick up key, which is the first row of the right column.
        /// </summary>
        void pickupRunAdvanceTextEntrySelected2(object sender, PlayerIndexEventArgs e)
        {
            pickupGrabTextMenuEntry2.isHighlighted = true;
            pickupCurrentKey2 = pressAKey;
            SetMenuEntryText();
        }
    }
}
