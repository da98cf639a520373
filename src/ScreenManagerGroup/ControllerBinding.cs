/*
 * Holds one fixed set of input bindings, mapping jump, pickup, throw and the four directions to a
 * keyboard key and gamepad buttons from the XNA input enums. All values come in through the single
 * constructor and are read back through getter methods. Nothing in the class changes them
 * afterward, so rebinding means building a new instance. Each direction takes two buttons, and
 * every other action takes one.
 */
using Microsoft.Xna.Framework.Input;

namespace CurseOfTheCrescentIsleDX.ScreenManagerGroup
{
    public class ControllerBinding
    {
        /// <summary>
        /// Each action pairs one Keys value with one or more Buttons values, and only the
        /// constructor writes these fields.
        /// </summary>
        private Keys jumpKey;
        private Buttons jumpButton;

        private Keys pickupKey;
        private Buttons pickupButton;

        private Keys throwKey;
        private Buttons throwButton;

        private Keys upKey;
        private Buttons upButton;
        /// <summary>
        /// The directions keep a second Buttons value so the same direction can be read from two
        /// gamepad inputs without a second binding object.
        /// </summary>
        private Buttons upButton2;

        private Keys downKey;
        private Buttons downButton;
        private Buttons downButton2;

        private Keys leftKey;
        private Buttons leftButton;
        private Buttons leftButton2;

        private Keys rightKey;
        private Buttons rightButton;
        private Buttons rightButton2;

        /// <summary>
        /// Arguments are positional and grouped per action: the key first, then the button, then
        /// the second button for directions. Neighbouring parameters often share a type, so
        /// swapping two of them still compiles and quietly rebinds actions.
        /// </summary>
        public ControllerBinding(Keys jumpKey, Buttons jumpButton, Keys pickupKey, Buttons pickupButton, Keys throwKey, Buttons throwButton, Keys upKey, Buttons upButton, Buttons upButton2, Keys downKey, Buttons downButton, Buttons downButton2, Keys leftKey, Buttons leftButton, Buttons leftButton2, Keys rightKey, Buttons rightButton, Buttons rightButton2)
        {
            this.jumpKey = jumpKey;
            this.jumpButton = jumpButton;
            this.pickupKey = pickupKey;
            this.pickupButton = pickupButton;
            this.throwKey = throwKey;
            this.throwButton = throwButton;
            this.upKey = upKey;
            this.upButton = upButton;
            this.upButton2 = upButton2;
            this.downKey = downKey;
            this.downButton = downButton;
            this.downButton2 = downButton2;
            this.leftKey = leftKey;
            this.leftButton = leftButton;
            this.leftButton2 = leftButton2;
            this.rightKey = rightKey;
            this.rightButton = rightButton;
            this.rightButton2 = rightButton2;
        }

        /// <summary>
        /// Keys and Buttons are enums, so each getter hands back a copy, and callers cannot alter
        /// the stored binding through it.
        /// </summary>
        public Buttons getJumpButton()
        {
            return jumpButton;
        }

        public Keys getJumpKey()
        {
            return jumpKey;
        }

        public Buttons getPickupButton()
        {
            return pickupButton;
        }

        public Keys getPickupKey()
        {
            return pickupKey;
        }

        public Buttons getThrowButton()
        {
            return throwButton;
        }

        public Keys getThrowKey()
        {
            return throwKey;
        }

        public Buttons getUpButton()
        {
            return upButton;
        }

        public Keys getUpKey()
        {
            return upKey;
        }

        /// <summary>
        /// Only the four directions have a second-button getter; jump, pickup and throw have none.
        /// </summary>
        public Buttons getUpButton2()
        {
            return upButton2;
        }

        public Buttons getDownButton()
        {
            return downButton;
        }

        public Keys getDownKey()
        {
            return downKey;
        }

        public Buttons getDownButton2()
        {
            return downButton2;
        }

        public Buttons getLeftButton()
        {
            return leftButton;
        }

        public Keys getLeftKey()
        {
            return leftKey;
        }

        public Buttons getLeftButton2()
        {
            return leftButton2;
        }

        public Buttons getRightButton()
        {
            return rightButton;
        }

        public Keys getRightKey()
        {
            return rightKey;
        }

        public Buttons getRightButton2()
        {
            return rightButton2;
        }
    }
}
