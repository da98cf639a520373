using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Design;
using Microsoft.Xna.Framework.Graphics;

using CurseOfTheCrescentIsleDX.Common;

namespace CurseOfTheCrescentIsleDX.ScreenManagerGroup
{
    /// <summary>
    /// Helper for reading input from keyboard and gamepad. This class tracks both
    /// the current and previous state of both input devices, and implements query
    /// properties for high level input actions such as "move up through the menu"
    /// or "pause the game".
    /// </summary>
    public class InputState
    {
        /// <summary>
        /// Every array below is indexed by (int)PlayerIndex, so four slots cover PlayerIndex.One to
        /// PlayerIndex.Four (0 to 3).
        /// </summary>
        public const int MaxInputs = 4;
        public readonly KeyboardState[] CurrentKeyboardStates;
        public readonly GamePadState[] CurrentGamePadStates;

        public readonly KeyboardState[] LastKeyboardStates;
        public readonly GamePadState[] LastGamePadStates;

        /// <summary>
        /// This class only ever sets an entry to true and never clears it. An entry that is true
        /// while the current state is not connected means that pad was unplugged.
        /// </summary>
        public readonly bool[] GamePadWasConnected;
        //
        // Constructs a new input state.
        //
        public InputState()
        {
            CurrentKeyboardStates = new KeyboardState[MaxInputs];
            CurrentGamePadStates = new GamePadState[MaxInputs];
            LastKeyboardStates = new KeyboardState[MaxInputs];
            LastGamePadStates = new GamePadState[MaxInputs];
            GamePadWasConnected = new bool[MaxInputs];
        }

        public void clearInputs()
        {
            Array.Clear(CurrentGamePadStates);
            Array.Clear(CurrentKeyboardStates);
            Array.Clear(LastGamePadStates);
            Array.Clear(LastKeyboardStates);
        }
        //
        // Reads the latest state of the keyboard and gamepad.
        //
        public void Update()
        {
            
            {
                // Each slot's current state must be copied into the Last arrays before it is
                // overwritten. Reading first would make Current and Last equal, and every "new
                // press" check would then stay false.
                for (int i = 0; i < MaxInputs; i++)
                {
                    LastKeyboardStates[i] = CurrentKeyboardStates[i];
                    LastGamePadStates[i] = CurrentGamePadStates[i];

                    CurrentKeyboardStates[i] = Keyboard.GetState((PlayerIndex)i);
                    CurrentGamePadStates[i] = GamePad.GetState((PlayerIndex)i);

                    // Keep track of whether a gamepad has ever been
                    // connected, so we can detect if it is unplugged.
                    if (CurrentGamePadStates[i].IsConnected)
                    {
                        // This stays true after a disconnect, so the flag records "has been
                        // connected" rather than "is connected".
                        GamePadWasConnected[i] = true;
                    }
                }
            }
        }
        public float LeftStickX()
        {
            return this.CurrentGamePadStates[1].ThumbSticks.Left.X * 1f;
        }

        /// <summary>
        /// Checks whether a key was newly pressed during this update.
        /// The controllingPlayer parameter controls which player's input is read.
        /// If controllingPlayer is null, it will accept input from any player.
        /// </summary>
        public bool IsNewKeyPress(Keys key,
                                                PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            // A press counts as new only on the first update the key is down. A key held across
            // updates returns false from then on. With a null controllingPlayer, players One to
            // Four are tried in order and the first match wins. If none matches, playerIndex is
            // left as Four, so read it only after a true result.
            if (controllingPlayer.HasValue)
            {
                // Read input from the specified player.
                playerIndex = controllingPlayer.Value;

                int i = (int)playerIndex;

                return (CurrentKeyboardStates[i].IsKeyDown(key) &&
                        LastKeyboardStates[i].IsKeyUp(key));
            }
            else
            {
                // Accept input from any player.
                return (IsNewKeyPress(key, PlayerIndex.One, out playerIndex) ||
                        IsNewKeyPress(key, PlayerIndex.Two, out playerIndex) ||
                        IsNewKeyPress(key, PlayerIndex.Three, out playerIndex) ||
                        IsNewKeyPress(key, PlayerIndex.Four, out playerIndex));
            }
        }

        /// <summary>
        /// Same rules as the key version: the first update the button is down, the player order
        /// when controllingPlayer is null, and playerIndex ending as Four when nothing matched.
        /// </summary>
        public bool IsNewButtonPress(Buttons button,
                                                PlayerIndex? controllingPlayer,
                                                out PlayerIndex playerIndex)
        {
            if (controllingPlayer.HasValue)
            {
                // Read input from the specified player.
                playerIndex = controllingPlayer.Value;

                int i = (int)playerIndex;

                return (CurrentGamePadStates[i].IsButtonDown(button) &&
                        LastGamePadStates[i].IsButtonUp(button));
            }
            else
            {
                // Accept input from any player.
                return (IsNewButtonPress(button, PlayerIndex.One, out playerIndex) ||
                        IsNewButtonPress(button, PlayerIndex.Two, out playerIndex) ||
                        IsNewButtonPress(button, PlayerIndex.Three, out playerIndex) ||
                        IsNewButtonPress(button, PlayerIndex.Four, out playerIndex));
            }
        }

        /// <summary>
        /// The Player1/Player2 in these binding names only picks which binding is tested. Every
        /// binding is read from the device chosen by controllingPlayer. So with controllingPlayer
        /// One, jumpButtonPlayer2 is tested on player one's pad. playerIndex comes from the first
        /// check that succeeds. skipTextButtonPlayer1 also triggers IsPauseGame, so one press can
        /// select and pause in the same update.
        /// </summary>
        public bool IsMenuSelect(PlayerIndex? controllingPlayer,
                                                out PlayerIndex playerIndex)
        {
            return IsNewKeyPress(Global.jumpKeyPlayer1, controllingPlayer, out playerIndex) ||
                        IsNewKeyPress(Keys.Space, controllingPlayer, out playerIndex) ||
                        IsNewKeyPress(Keys.Enter, controllingPlayer, out playerIndex) ||
                        IsNewButtonPress(Global.skipTextButtonPlayer1, controllingPlayer,out playerIndex) ||
                        IsNewButtonPress(Global.jumpButtonPlayer1, controllingPlayer, out playerIndex) ||
                        IsNewButtonPress(Global.jumpButtonPlayer2, controllingPlayer, out playerIndex);
        }
        /// <summary>
        /// This shares the right bindings with IsMenuRight, so a single press on one of them makes
        /// both true.
        /// </summary>
        public bool IsMenuPlus(PlayerIndex? controllingPlayer,
                                               out PlayerIndex playerIndex)
        {
            return IsNewKeyPress(Keys.OemPlus, controllingPlayer, out playerIndex) ||
                        IsNewKeyPress(Global.rightKeyPlayer1, controllingPlayer, out playerIndex) ||
                        IsNewButtonPress(Global.rightButtonPlayer1, controllingPlayer, out playerIndex) ||
                        IsNewButtonPress(Global.rightButton2Player1, controllingPlayer, out playerIndex) ||
                        IsNewButtonPress(Global.rightButtonPlayer2, controllingPlayer, out playerIndex) ||
                        IsNewButtonPress(Global.rightButton2Player2, controllingPlayer, out playerIndex);
        }
        /// <summary>
        /// This shares the left bindings with IsMenuLeft, so a single press on one of them makes
        /// both true.
        /// </summary>
        public bool IsMenuMinus(PlayerIndex? controllingPlayer,
                                                out PlayerIndex playerIndex)
        {
            return IsNewKeyPress(Keys.OemMinus, controllingPlayer, out playerIndex) ||
                        IsNewKeyPress(Global.leftKeyPlayer1, controllingPlayer, out playerIndex) ||
                        IsNewButtonPress(Global.leftButtonPlayer1, controllingPlayer, out playerIndex) ||
                        IsNewButtonPress(Global.leftButton2Player1, controllingPlayer, out playerIndex) ||
                        IsNewButtonPress(Global.leftButtonPlayer2, controllingPlayer, out playerIndex) ||
                        IsNewButtonPress(Global.leftButton2Player2, controllingPlayer, out playerIndex);
        }

        /// <summary>
        /// This returns every key currently held, not only new presses, so a held key shows up on
        /// every update. A null controllingPlayer returns null and sets playerIndex to One, so
        /// callers must check for null.
        /// </summary>
        public Keys[] IsMenuKeyPress(PlayerIndex? controllingPlayer,
                                                    out PlayerIndex playerIndex)
        {
            if (controllingPlayer.HasValue)
            {
                // Read input from the specified player.
                playerIndex = controllingPlayer.Value;

                int i = (int)playerIndex;

                return CurrentKeyboardStates[i].GetPressedKeys();
            }
            else
            {
                playerIndex = PlayerIndex.One;
                return null;
            }
        }


        /// <summary>
        /// True if any of the four pads newly pressed the button. This overload does not report
        /// which pad it was.
        /// </summary>
        public bool IsNewButtonPress(Buttons button)
        {
            // Accept input from any player.
            for (int i = 0; i < 4; i++)
            {
                if (IsNewButtonPress(button, (PlayerIndex)i)) return true;
            }
            return false;
        }
        
        /// <summary>
        /// playerIndex must be in 0..3, or the array access throws.
        /// </summary>
        public bool IsNewButtonPress(Buttons button, PlayerIndex playerIndex)
        {
            return (CurrentGamePadStates[(int)playerIndex].IsButtonDown(button) &&
                    LastGamePadStates[(int)playerIndex].IsButtonUp(button));
        }

        //
        // Helper for checking if a key was newly pressed during this update,
        // accepting input from any player.
        //
        public bool IsNewKeyPress(Keys key)
        {
            // Accept input from any player.
            for (int i = 0; i < 4; i++)
            {
                if (IsNewKeyPress(key, (PlayerIndex)i)) return true;
            }
            return false;
        }
        
        /// <summary>
        /// playerIndex must be in 0..3, or the array access throws.
        /// </summary>
        public bool IsNewKeyPress(Keys key, PlayerIndex playerIndex)
        {
            return (CurrentKeyboardStates[(int)playerIndex].IsKeyDown(key) &&
                    LastKeyboardStates[(int)playerIndex].IsKeyUp(key));
        }

        //
        // Checks for a "menu cancel" input action.
        // The controllingPlayer parameter controls which player can activate the action.
        // If controllingPlayer is null, it will accept input from any player.
        //
        public bool IsMenuCancel(PlayerIndex? controllingPlayer,
                                                out PlayerIndex playerIndex)
        {
            // Cancel shares the throw bindings with BackupText, so in dialogue the same press also
            // counts as backing up text.
            return IsNewKeyPress(Global.throwKeyPlayer1, controllingPlayer, out playerIndex) || IsNewButtonPress(Global.throwButtonPlayer1, controllingPlayer, out playerIndex) || IsNewButtonPress(Global.throwButtonPlayer2, controllingPlayer, out playerIndex);
        }
        //
        // Checks for a "menu up" input action.
        // The controllingPlayer parameter controls which player can activate the action.
        // If controllingPlayer is null, it will accept input from any player.
        //
        public bool IsMenuUp(PlayerIndex? controllingPlayer)
        {
            PlayerIndex playerIndex;
            return IsNewKeyPress(Global.upKeyPlayer1, controllingPlayer, out playerIndex) || IsNewKeyPress(Global.upKeyPlayer2, controllingPlayer, out playerIndex) || IsNewButtonPress(Global.upButtonPlayer1, controllingPlayer, out playerIndex) || IsNewButtonPress(Global.upButtonPlayer2, controllingPlayer, out playerIndex) || IsNewButtonPress(Global.upButton2Player1, controllingPlayer, out playerIndex) || IsNewButtonPress(Global.upButton2Player2, controllingPlayer, out playerIndex);
        }
        //
        // Checks for a "menu down" input action.
        // The controllingPlayer parameter controls which player can activate the action.
        // If controllingPlayer is null, it will accept input from any player.
        //
        public bool IsMenuDown(PlayerIndex? controllingPlayer)
        {
            PlayerIndex playerIndex;
            return IsNewKeyPress(Global.downKeyPlayer1, controllingPlayer, out playerIndex) || IsNewKeyPress(Global.downKeyPlayer2, controllingPlayer, out playerIndex) || IsNewButtonPress(Global.downButtonPlayer1, controllingPlayer, out playerIndex) || IsNewButtonPress(Global.downButtonPlayer2, controllingPlayer, out playerIndex) || IsNewButtonPress(Global.downButton2Player1, controllingPlayer, out playerIndex) || IsNewButtonPress(Global.downButton2Player2, controllingPlayer, out playerIndex);
        }
        //
        // Checks for a "menu left" input action.
        // The controllingPlayer parameter controls which player can activate the action.
        // If controllingPlayer is null, it will accept input from any player.
        //
        public bool IsMenuLeft(PlayerIndex? controllingPlayer)
        {
            PlayerIndex playerIndex;
            return IsNewKeyPress(Global.leftKeyPlayer1, controllingPlayer, out playerIndex) || IsNewKeyPress(Global.leftKeyPlayer2, controllingPlayer, out playerIndex) || IsNewButtonPress(Global.leftButtonPlayer1, controllingPlayer, out playerIndex) || IsNewButtonPress(Global.leftButtonPlayer2, controllingPlayer, out playerIndex) || IsNewButtonPress(Global.leftButton2Player1, controllingPlayer, out playerIndex) || IsNewButtonPress(Global.leftButton2Player2, controllingPlayer, out playerIndex);
        }
        //
        // Checks for a "menu right" input action.
        // The controllingPlayer parameter controls which player can activate the action.
        // If controllingPlayer is null, it will accept input from any player.
        //
        public bool IsMenuRight(PlayerIndex? controllingPlayer)
        {
            PlayerIndex playerIndex;
            return IsNewKeyPress(Global.rightKeyPlayer1, controllingPlayer, out playerIndex) || IsNewKeyPress(Global.rightKeyPlayer2, controllingPlayer, out playerIndex) || IsNewButtonPress(Global.rightButtonPlayer1, controllingPlayer, out playerIndex) || IsNewButtonPress(Global.rightButtonPlayer2, controllingPlayer, out playerIndex) || IsNewButtonPress(Global.rightButton2Player1, controllingPlayer, out playerIndex) || IsNewButtonPress(Global.rightButton2Player2, controllingPlayer, out playerIndex);
        }

        /// <summary>
        /// The dialogue properties take input from every player slot and never filter by a
        /// controlling player. Each is true only on the update a binding is first pressed.
        /// </summary>
        public bool ProceedText
        {
            get
            {
                return (IsNewKeyPress(Global.pickupKeyPlayer1) || IsNewKeyPress(Global.pickupKeyPlayer2) || IsNewButtonPress(Global.pickupButtonPlayer1) || IsNewButtonPress(Global.pickupButtonPlayer2));
            }
        }
        public bool BackupText
        {
            get
            {
                return (IsNewKeyPress(Global.throwKeyPlayer1) || IsNewKeyPress(Global.throwKeyPlayer2) || IsNewButtonPress(Global.throwButtonPlayer1) || IsNewButtonPress(Global.throwButtonPlayer2));
            }
        }
        /// <summary>
        /// The skipText bindings are also read by IsPauseGame, so a skip press also registers as
        /// pause if both are queried in one update.
        /// </summary>
        public bool SkipText
        {
            get
            {
                return (IsNewKeyPress(Global.skipTextKeyPlayer1) || IsNewButtonPress(Global.skipTextButtonPlayer1) || IsNewKeyPress(Global.skipTextKeyPlayer2) || IsNewButtonPress(Global.skipTextButtonPlayer2));
            }
        }
        //
        // Checks for a "pause the game" input action.
        // The controllingPlayer parameter controls which player can activate the action.
        // If controllingPlayer is null, it will accept input from any player.
        //
        public bool IsPauseGame(PlayerIndex? controllingPlayer)
        {
            PlayerIndex playerIndex;
            // Pause shares the skipText bindings, while Escape is fixed.
            return IsNewKeyPress(Keys.Escape, controllingPlayer, out playerIndex) ||
                        IsNewKeyPress(Global.skipTextKeyPlayer1, controllingPlayer, out playerIndex) ||
                        IsNewButtonPress(Global.skipTextButtonPlayer1, controllingPlayer, out playerIndex) ||
                        IsNewButtonPress(Global.skipTextButtonPlayer2, controllingPlayer, out playerIndex);
        }

        /// <summary>
        /// This returns the held state, which is true on every update while the key is down. Use
        /// IsNewKeyPress when only the first update should count.
        /// </summary>
        public bool IsKeyDown(Keys key, PlayerIndex playerIndex)
        {
            return (CurrentKeyboardStates[(int)playerIndex].IsKeyDown(key));
        }
        public bool IsButtonDown(Buttons button, PlayerIndex playerIndex)
        {
            return (CurrentGamePadStates[(int)playerIndex].IsButtonDown(button));
        }
        /// <summary>
        /// The stick is squared first, so a full diagonal gives about ±1 on each axis instead of
        /// about ±0.707.
        /// </summary>
        public float LeftThumbstickX(PlayerIndex playerIndex)
        {
            Vector2 unSquared = this.CurrentGamePadStates[(int)playerIndex].ThumbSticks.Left;
            return CircleToSquare(unSquared).X;
        }
        public float LeftThumbstickY(PlayerIndex playerIndex)
        {
            Vector2 unSquared = this.CurrentGamePadStates[(int)playerIndex].ThumbSticks.Left;
            return CircleToSquare(unSquared).Y;
        }

        /// <summary>
        /// Roundness 0 gives the full circle-to-square mapping with no blending.
        /// </summary>
        public static Vector2 CircleToSquare(Vector2 point)
        {
            return CircleToSquare(point, 0.0);
        }

        /// <summary>
        /// Maps a point in the unit circle onto the square [-1,1]². The point is scaled by 1 /
        /// max(|cos|, |sin|) of its direction, a factor between 1 (on the axes) and √2 (on the
        /// diagonals).
        /// </summary>
        public static Vector2 CircleToSquare(Vector2 point, double innerRoundness)
        {
            const double pi = MathHelper.Pi;
            // Atan2 returns [-π, π], so angle is in [0, 2π], measured from the negative X axis.
            // For example, (0.7071, 0.7071) gives π/4 + π = 5π/4.
            double angle = Math.Atan2(point.Y, point.X) + pi; //circle!
            Vector2 newPoint;
            // Each branch divides by the cosine or sine that has the larger magnitude in its
            // quarter, with the sign chosen so the factor is positive. For (0.7071, 0.7071), 5π/4
            // falls in the third branch: -1/cos(5π/4) ≈ 1.414, giving about (1, 1). The zero
            // vector gives angle π, factor 1, and stays (0, 0).
            if (angle <= pi / 4 || angle > 7 * pi / 4)
            {
                newPoint = point * (float)(1 / Math.Cos(angle));
            }
            else if (angle > pi / 4 && angle <= 3 * pi / 4)
            {
                newPoint = point * (float)(1 / Math.Sin(angle));
            }
            else if (angle > 3 * pi / 4 && angle <= 5 * pi / 4)
            {
                newPoint = point * (float)(-1 / Math.Cos(angle));
            }
            else if (angle > 5 * pi / 4 && angle <= 7 * pi / 4)
            {
                newPoint = point * (float)(-1 / Math.Sin(angle));
            }
            else
            {
                // The four ranges cover all of [0, 2π], so this is reached only when the angle is
                // NaN, that is, when a component is NaN and every comparison is false.
                throw new InvalidOperationException("Invalid angle...?");
            }
            // Math.Pow(length, 0) would be 1 anyway and Lerp would return newPoint, so this branch
            // only skips that work.
            if (innerRoundness == 0)
            {
                return newPoint;
            }
            else
            {
                float length = point.Length();

                // The blend weight grows with distance from the centre. With roundness 2, length
                // 0.5 gives 0.25, so the result stays close to the round input. Length 1 gives 1,
                // the fully squared point. Lengths above 1 give a weight above 1 and extrapolate
                // past newPoint.
                double exponent = Math.Pow(length, innerRoundness);

                Vector2 lerped = Vector2.Lerp(point, newPoint, (float)exponent);
                return lerped;
            }
        }
    }
}
