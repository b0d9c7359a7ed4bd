/*
 * Samples the mouse, the keyboard and four gamepads once per simulation step in Update, and
 * answers edge and repeat queries against that sample. Keys and pad buttons carry a handled flag
 * that Update clears. The first KeyPressed, KeyHeld or PadPressed call to report a key or button
 * in a step claims it, and later callers get false until the next step. Mouse and key press memory
 * changes only when a query runs, not in Update.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace thaums {
    class Input {
        const int KEY_REPEAT_DELAY = 25;                // First repeated character after this many frames
        const int KEY_REPEAT_RATE = 4;                  // The number of frames between repeats

        MouseState mouse;
        readonly Dictionary<GUI.MouseButtons, bool> mouseWasDown;
        readonly Keys[] keysValues;
        KeyboardState keyboard;
        readonly Dictionary<Keys, bool> keyWasDown;
        /// <summary>
        /// Indexed by Keys value; each slot holds how many consecutive steps the key has been down,
        /// and is reset to zero on release.
        /// </summary>
        readonly int[] keyCounters;
        /// <summary>
        /// Per-key handled flags, cleared at every Update.
        /// </summary>
        readonly bool[] keyHandlers;

        readonly Buttons[] buttonsValues;
        readonly GamePadState[] padsThisFrame;
        readonly GamePadState[] padsLastFrame;
        /// <summary>
        /// One handled flag per button for each of the four pads.
        /// </summary>
        readonly Dictionary<Buttons, bool>[] buttonHandlers;

        public Input() {
            this.mouseWasDown = new Dictionary<GUI.MouseButtons, bool>();

            this.keysValues = (Keys[])Enum.GetValues(typeof(Keys));
            this.keyWasDown = new Dictionary<Keys, bool>();
            this.keyCounters = new int[256];
            this.keyHandlers = new bool[256];
            foreach (var key in this.keysValues) {
                var idx = (int)key;
                this.keyCounters[idx] = 0;
                this.keyHandlers[idx] = false;
            }

            this.buttonsValues = (Buttons[])Enum.GetValues(typeof(Buttons));
            this.padsThisFrame = new GamePadState[4];
            this.padsLastFrame = new GamePadState[4];
            this.buttonHandlers = new Dictionary<Buttons, bool>[4];
            for (int padIndex = 0; padIndex < 4; padIndex++) {
                this.buttonHandlers[padIndex] = new Dictionary<Buttons, bool>();

                foreach (var button in this.buttonsValues) {
                    this.buttonHandlers[padIndex][button] = false;
                }
            }
        }

        /// <summary>
        /// Must run before the queries each step: it clears all handled flags, counts held keys,
        /// and shifts each pad's state into the last-frame slot before reading the new one for
        /// PadPressed to compare.
        /// </summary>
        public void Update() {
            this.mouse = Mouse.GetState();

            this.keyboard = Keyboard.GetState();
            var pressedKeys = this.keyboard.GetPressedKeys();
            foreach (var key in this.keysValues) {
                var idx = (int)key;
                this.keyHandlers[idx] = false;

                if (Array.IndexOf(pressedKeys, key) == -1) {
                    this.keyCounters[idx] = 0;
                } else {
                    this.keyCounters[idx]++;
                }
            }

            for (int padIndex = 0; padIndex < 4; padIndex++) {
                this.padsLastFrame[padIndex] = this.padsThisFrame[padIndex];
                this.padsThisFrame[padIndex] = GamePad.GetState((PlayerIndex)padIndex);
                foreach (var button in this.buttonsValues) {
                    this.buttonHandlers[padIndex][button] = false;
                }
            }
        }

        public void NotifyAdded(IEntity entity) { }

        public void NotifyRemoved(IEntity entity) { }

        /// <summary>
        /// Reports a click on release: one call sees the press and records it, and a later call
        /// that sees the button up returns true once. Any button other than Left reads the right
        /// button.
        /// </summary>
        public bool MouseClicked(GUI.MouseButtons button) {
            var pressed = false;
            var down = button == GUI.MouseButtons.Left ? this.mouse.LeftButton : this.mouse.RightButton;

            if (!this.mouseWasDown.ContainsKey(button))
                this.mouseWasDown[button] = false;

            if (this.mouseWasDown[button] == false && down == ButtonState.Pressed) {
                this.mouseWasDown[button] = true;

            } else if (this.mouseWasDown[button] == true && down == ButtonState.Released) {
                this.mouseWasDown[button] = false;
                pressed = true;
            }

            return pressed;
        }

        public bool MouseWithin(Rectangle bounds) {
            return bounds.Contains(this.mouse.Position);
        }

        /// <summary>
        /// Returns true once when a call sees the key down after a call saw it up, unless another
        /// query already claimed the key this step.
        /// </summary>
        public bool KeyPressed(Keys key) {
            var pressed = false;

            if (!this.keyWasDown.ContainsKey(key))
                this.keyWasDown[key] = false;

            if (this.keyWasDown[key] == false && keyHandlers[(int)key] == false && this.keyboard.IsKeyDown(key)) {
                this.keyHandlers[(int)key] = true;
                this.keyWasDown[key] = true;
                pressed = true;

            } else if (this.keyWasDown[key] == true && this.keyboard.IsKeyUp(key)) {
                this.keyWasDown[key] = false;
            }

            return pressed;
        }

        /// <summary>
        /// Works from the step counter: true on the first held step, then on step 25 and every 4th
        /// step after (29, 33, ...); with repeatDelay false, true on every held step. It claims the
        /// key even when it returns false, so a later KeyPressed in the same step gets false.
        /// </summary>
        public bool KeyHeld(Keys key, bool repeatDelay = true) {
            if (keyHandlers[(int)key])
                return false;

            keyHandlers[(int)key] = true;
            var ctr = keyCounters[(int)key];
            if (ctr > 0) {
                if (ctr == 1) return true;
                if (!repeatDelay || (ctr >= KEY_REPEAT_DELAY && (ctr - KEY_REPEAT_DELAY) % KEY_REPEAT_RATE == 0))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// True when the button went from up last step to down this step and no earlier call this
        /// step claimed it.
        /// </summary>
        public bool PadPressed(PlayerIndex player, Buttons button) {
            var pad = this.padsThisFrame[(int)player];
            var lastpad = this.padsLastFrame[(int)player];

            if (!buttonHandlers[(int)player][button] && lastpad.IsButtonUp(button) && pad.IsButtonDown(button)) {
                buttonHandlers[(int)player][button] = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Checks connected pads in order One to Four and stops at the first that reports a press,
        /// claiming only that pad's button.
        /// </summary>
        public bool PadPressed(Buttons button) {
            if (padsThisFrame[0].IsConnected && PadPressed(PlayerIndex.One, button))
                return true;
            if (padsThisFrame[1].IsConnected && PadPressed(PlayerIndex.Two, button))
                return true;
            if (padsThisFrame[2].IsConnected && PadPressed(PlayerIndex.Three, button))
                return true;
            if (padsThisFrame[3].IsConnected && PadPressed(PlayerIndex.Four, button))
                return true;
            return false;
        }
    }
}
