/*
 * Builds the screen's interface afresh each fixed tick as an immediate-mode GUI, in which each
 * widget call reads input and queues its draw commands in one pass. FixedUpdate clears the shared
 * display list, adds the debug overlay, then picks a start, in-game or win layout from State.Mode,
 * and finally handles the debug keys and the stats label. Open menus come from State.MenuStack,
 * and only its top entry is laid out. activeElement carries keyboard, pad and mouse focus from one
 * tick to the next, and Align places each widget relative to the client bounds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using thaums.Action;
using thaums.Content;
using thaums.Physics;
using thaums.Render;

namespace thaums.GUI
{
    class UISystem : thaums.System<ICollidable>
    {
        readonly int maxMenuSize = 100;
        /// <summary>
        /// Focused widget, kept across ticks: Owner is a menu id and Index the item within it; the
        /// text box counts as focused only while this equals ID(1, 0).
        /// </summary>
        ID activeElement;

        readonly Input input;
        /// <summary>
        /// Every widget appends here, and FixedUpdate clears it at the start of each tick, so
        /// commands live for one tick only.
        /// </summary>
        readonly List<DisplayCommand> displayList;
        /// <summary>
        /// Scratch roster that LayoutGame clears and refills each tick in turn order.
        /// </summary>
        readonly List<IActive> orderedCharacters;

        #region Layout Tools
        Color ActiveBorderColor { get { return Color.DeepSkyBlue; } }
        /// <summary>
        /// Borders and text turn SpringGreen while the debug overlay is on.
        /// </summary>
        Color BorderColor { get { return State.DebugOverlay ? Color.SpringGreen : Color.WhiteSmoke; } }
        Color TextColor { get { return State.DebugOverlay ? Color.SpringGreen : Color.WhiteSmoke; } }
        /// <summary>
        /// Black at half alpha, used to dim whatever lies behind panels and menus.
        /// </summary>
        Color OverlayColor { get { return Color.Black * 0.5f; } }

        /// <summary>
        /// Shifts a box laid out from the origin to the client area's centre or far edge on each
        /// axis; Start leaves that axis as it is, and any existing offset is kept because it adds
        /// to X and Y. Example: with client bounds (0, 0, 800, 600), a box 200 wide centred
        /// horizontally gets X = 400 - 100 = 300.
        /// </summary>
        Rectangle Align(Rectangle bounds, Alignment horizontal = Alignment.Start, Alignment vertical = Alignment.Start)
        {
            if (horizontal == Alignment.Center)
                bounds.X += State.ClientBounds.Center.X - (bounds.Width / 2);
            else if (horizontal == Alignment.End)
                bounds.X += State.ClientBounds.Right - bounds.Width;

            if (vertical == Alignment.Center)
                bounds.Y += State.ClientBounds.Center.Y - (bounds.Height / 2);
            else if (vertical == Alignment.End)
                bounds.Y += State.ClientBounds.Bottom - bounds.Height;

            return bounds;
        }

        /// <summary>
        /// Queues a fill and/or a border of four strips, each thickness wide and lying inside
        /// bounds; with neither colour nothing is added. The fill goes in first, so a renderer that
        /// draws in list order puts the border on top.
        /// </summary>
        void Box(Rectangle bounds, Color? stroke = null, Color? fill = null, int thickness = 1)
        {
            if (fill.HasValue)
                displayList.Add(DisplayCommand.Box(bounds, fill.Value));

            if (stroke.HasValue)
            {
                // Left, right, top, then bottom strip; the corners are covered twice.
                displayList.Add(DisplayCommand.Box(new Rectangle(bounds.Location, new Point(thickness, bounds.Height)), stroke.Value));
                displayList.Add(DisplayCommand.Box(new Rectangle(new Point(bounds.Right - thickness, bounds.Top), new Point(thickness, bounds.Height)), stroke.Value));
                displayList.Add(DisplayCommand.Box(new Rectangle(bounds.Location, new Point(bounds.Width, thickness)), stroke.Value));
                displayList.Add(DisplayCommand.Box(new Rectangle(new Point(bounds.Left, bounds.Bottom - thickness), new Point(bounds.Width, thickness)), stroke.Value));
            }
        }

        /// <summary>
        /// While focused, edits text in place from this tick's keys, then draws it centred just
        /// above the screen centre. Backspace or Delete removes the last character, and period,
        /// digits from both rows and the numpad, and letters in lower case are appended. Several
        /// keys in one tick are applied in that checking order.
        /// </summary>
        void Textbox(int font, ref string text)
        {
            var isActive = activeElement == new ID(1, 0);

            if (isActive)
            {
                // Backspace or delete
                if (input.KeyHeld(Keys.Back, true) || input.KeyHeld(Keys.Delete, true))
                {
                    // Guards Substring against empty text.
                    if (text.Length > 0)
                        text = text.Substring(0, text.Length - 1);
                }

                // Period
                if (input.KeyHeld(Keys.OemPeriod, true) || input.KeyHeld(Keys.Decimal, true))
                    text += ".";

                // Numbers
                for (var k = Keys.D0; k <= Keys.D9; k++)
                    if (input.KeyHeld(k, true))
                        text += k - Keys.D0;

                // Numpad
                for (var k = Keys.NumPad0; k <= Keys.NumPad9; k++)
                    if (input.KeyHeld(k, true))
                        text += k - Keys.NumPad0;

                // Alphabet
                for (var k = Keys.A; k <= Keys.Z; k++)
                    if (input.KeyHeld(k, true))
                        text += k.ToString().ToLower();
            }

            // Empty text is measured as a single space, so the box keeps one line's height instead
            // of collapsing.
            var box = Align(new Rectangle(Point.Zero, Fonts.Data[font].MeasureString(string.IsNullOrEmpty(text) ? " " : text).ToPoint()),
                Alignment.Center, Alignment.Center);
            // Moves the box up by its own height, so its bottom edge sits on the screen centre.
            box.Offset(0, -box.Height);
            Box(box, isActive ? ActiveBorderColor : BorderColor, OverlayColor, 2);

            // The text is inset 2 px to clear the 2 px border.
            displayList.Add(DisplayCommand.UIText(font, text, box.Location + new Point(2, 2), TextColor));
        }

        /// <summary>
        /// Measures the text, aligns its box, then adds offset; because offset comes after
        /// alignment, with Start on both axes it is simply the absolute position.
        /// </summary>
        void Label(int font, string text, Point? offset = null, Color? color = null,
            Alignment horizontal = Alignment.Start, Alignment vertical = Alignment.Start)
        {
            var text_size = Fonts.Data[font].MeasureString(text);
            var text_box = new Rectangle(Point.Zero, text_size.ToPoint());

            text_box = Align(text_box, horizontal, vertical);
            text_box.Offset(offset ?? Point.Zero);
            displayList.Add(DisplayCommand.UIText(font, text, text_box.Location, color ?? TextColor));
        }


        // Draw a menu, and return the index of the selected item if one has been picked
        int Menu(Menus id, Vector2 offset, params string[] items)
        {
            // -1 means nothing was picked this tick.
            var selectedItem = -1;

            // Arrow and D-pad navigation act only once this menu owns focus; otherwise focus jumps
            // to its first item, so a menu that has just appeared starts at item 0.
            if (activeElement.Owner == (int)id)
            {
                if (input.KeyPressed(Keys.Down) || input.PadPressed(Buttons.DPadDown) || input.PadPressed(Buttons.LeftThumbstickDown))
                    activeElement.Index++;
                else if (input.KeyPressed(Keys.Up) || input.PadPressed(Buttons.DPadUp) || input.PadPressed(Buttons.LeftThumbstickUp))
                    activeElement.Index--;

                // Clamps without wrapping: Up on item 0 stays on item 0.
                activeElement.Index = MathHelper.Clamp(activeElement.Index, 0, items.Length - 1);
            }
            else
                activeElement = new ID((int)id, 0);

            // The first pass measures every item in Choco72 to get the block's total height and
            // widest width, which are used for centring.
            var sizes = new Vector2[items.Length];
            var size = Vector2.Zero;
            for (var i = 0; i < items.Length; i++)
            {
                var text_size = Fonts.Data[Fonts.Choco72].MeasureString(items[i]);
                sizes[i] = text_size;
                size.Y += text_size.Y;
                size.X = MathHelper.Max(size.X, text_size.X);
            }

            // Block top-left is the screen centre minus half the block plus offset. Example: items
            // 300x80 and 200x80 give size (300, 160); at centre (400, 300) the first item starts
            // at (250, 220).
            var pos = State.ClientBounds.Center.ToVector2() - (size / 2) + offset;
            for (var i = 0; i < items.Length; i++)
            {
                // Rows stack downward by each item's own height; MenuItem reports a pick only for
                // the focused item.
                if (MenuItem(items[i], new ID((int)id, i), pos, sizes[i]))
                    selectedItem = i;

                pos.Y += sizes[i].Y;
            }

            // Return to last menu
            if (input.KeyPressed(Keys.Escape) || input.PadPressed(Buttons.Start) || input.PadPressed(Buttons.B))
            {
                // Back pops the top menu and cancels any pick made this tick, so a confirm and a
                // back in the same tick count as back.
                State.MenuStack.Pop();
                selectedItem = -1;
            }
            return selectedItem;
        }

        // Draw a menu in the center of the screen
        int Menu(Menus id, params string[] items)
        {
            return Menu(id, Vector2.Zero, items);
        }

        /// <summary>
        /// Hovering focuses the item even if another menu held focus. Left click, Enter or pad A
        /// confirms the focused item, and the click is not checked against the item's bounds.
        /// </summary>
        bool MenuItem(string text, ID id, Vector2 offset, Vector2 size)
        {
            var bounds = new Rectangle(offset.ToPoint(), size.ToPoint());

            if (input.MouseWithin(bounds))
                activeElement = id;

            // The focused item is drawn in the active colour.
            displayList.Add(DisplayCommand.UIText(Fonts.Choco72, text, offset, activeElement == id ? ActiveBorderColor : TextColor));
            return activeElement == id && (input.MouseClicked(MouseButtons.Left) || input.KeyPressed(Keys.Enter) || input.PadPressed(Buttons.A));
        }
        #endregion

        /// <summary>
        /// Keeps the given list by reference; FixedUpdate refills that same list each tick.
        /// </summary>
        public UISystem(GameState state, Input input, List<DisplayCommand> displayList) : base(state)
        {
            this.input = input;
            this.displayList = displayList;
            orderedCharacters = new List<IActive>();
        }

        /// <summary>
        /// Order matters: clearing first, the overlay before the layout, and the stats label last
        /// decide where each command lands in the list.
        /// </summary>
        public override void FixedUpdate()
        {
            displayList.Clear();

            #region Dev overlay
            if (State.DebugOverlay)
            {
                var world = State.WorldTransform;
                foreach (var entity in Entities)
                {
                    // Colour priority: gold if attached, otherwise red if it collided this frame
                    // or last, otherwise green.
                    var collided = entity.CollidedThisFrame || entity.CollidedLastFrame;
                    var col = entity.AttachedTo != null ? Color.Gold : collided ? Color.Firebrick : Color.SpringGreen;
                    // Shows the entity, its position and velocity rounded to one decimal, and TTL
                    // only when set.
                    var text = string.Format("{0}\r\nX: {1} Y: {2}\r\ndX: {3} dY: {4}\r\n{5}",
                        entity, Math.Round(entity.Location.X, 1), Math.Round(entity.Location.Y, 1),
                        Math.Round(entity.Velocity.X, 1), Math.Round(entity.Velocity.Y, 1),
                        entity.TTL.HasValue ? string.Format("TTL: {0}\n", entity.TTL.Value) : "");
                    // The label is anchored at the entity's bottom-left corner in screen space.
                    var pos = Vector2.Transform(new Vector2(entity.Location.X, entity.Location.Y + entity.Size.Y), State.WorldTransform);
                    displayList.Add(DisplayCommand.UIText(Fonts.Choco12, text, pos, col));

                    // Transforms both corners and takes their difference, so the box's width and
                    // height follow the world transform's scale.
                    var box_nw = Vector2.Transform(entity.Location, world);
                    var box_se = Vector2.Transform(entity.Location + entity.Size.ToVector2(), world);
                    var h = (int)(box_se.Y - box_nw.Y);
                    var w = (int)(box_se.X - box_nw.X);
                    Box(new Rectangle(box_nw.ToPoint(), new Point(w, h)), col, null, 2);
                }

                // Collision areas from this frame's stats are filled in Firebrick with alpha set
                // to 96.
                var colour = Color.Firebrick;
                colour.A = 96;
                foreach (var box in State.Stats.CollisionPixelBounds)
                {
                    var box_nw = Vector2.Transform(box.Location.ToVector2(), world);
                    var box_se = Vector2.Transform(box.Location.ToVector2() + box.Size.ToVector2(), world);
                    var h = (int)(box_se.Y - box_nw.Y);
                    var w = (int)(box_se.X - box_nw.X);
                    Box(new Rectangle(box_nw.ToPoint(), new Point(w, h)), null, colour, 2);
                }
            }
            #endregion

            // Menu & screen layout
            switch (State.Mode)
            {
                // The Begin and Run start states share one layout.
                case GameMode.BeginStartScreen:
                case GameMode.RunStartScreen:
                    LayoutStart();
                    break;
                case GameMode.BeginGame:
                case GameMode.RunGame:
                    LayoutGame();
                    break;
                case GameMode.EndGame:
                    LayoutWin();
                    break;

                // Nothing is drawn while exiting.
                case GameMode.ExitApplication:
                    break;

                default:
                    throw new Exception(string.Format("unknown gamestate {0}", State.Mode));
            }

            // Keys are read after the layout, so the F1 overlay boxes change from the next tick,
            // while the stats label below already reads the new flag this tick.
            if (input.KeyPressed(Keys.F1))
                State.DebugOverlay = !State.DebugOverlay;

            if (input.KeyPressed(Keys.F2))
                State.DebugSlowTime = !State.DebugSlowTime;

            // F3 only raises a request flag; this method never clears it.
            if (input.KeyPressed(Keys.F3) && !State.DebugToggleVsync)
                State.DebugToggleVsync = true;

            if (State.DebugOverlay)
            {
                // Floors to one decimal: 59.97 becomes 59.9.
                var fps = (Math.Floor(State.Stats.FPS * 10) / 10);
                var ups = (Math.Floor(State.Stats.UPS * 10) / 10);
                var entities = State.Stats.EntityCount;
                // The total includes the per-pixel tests, which are also shown on their own.
                var checks = State.Stats.CollisionBoundingBoxCount + State.Stats.CollisionPerPixelCount;
                var checks_per = State.Stats.CollisionPerPixelCount;
                var s = $"Simulation entities: {entities}\r\nCollision tests: {checks} ({checks_per} per-pixel)\r\nFPS: {fps:00.0} ({ups:00.0})";

                // The pause factor is shown only when below 1.
                if (State.PauseFactor < 1.0)
                    s += $"\nPause factor: {State.PauseFactor}";
                // Stats are placed in the top-right corner.
                Label(Fonts.Choco18, s, null, null, Alignment.End, Alignment.Start);
            }
        }


        /// <summary>
        /// Dims the screen, draws the title and runs whichever menu is on top of MenuStack, pushing
        /// StartMenu when the stack is empty.
        /// </summary>
        void LayoutStart()
        {
            Box(State.ClientBounds, null, OverlayColor);
            // The leading newline drops the title one line below the top edge.
            Label(Fonts.AlphaWizard128, "\nTHAUMATURGES", null, null, Alignment.Center);

            if (State.MenuStack.Count == 0)
                State.MenuStack.Push(Menus.StartMenu);

            if (State.MenuStack.Any())
            {
                var menu = State.MenuStack.Peek();

                int id;
                switch (menu)
                {
                    case Menus.StartMenu:
                        // Host clears the stack and starts a game, Join pushes JoinMenu so that
                        // back returns here, and Exit requests shutdown.
                        id = Menu(Menus.StartMenu, "Host Game", "Join Game", "Exit Game");
                        switch (id)
                        {
                            case 0:
                                State.MenuStack.Pop();
                                State.Mode = GameMode.BeginGame;
                                break;
                            case 1:
                                State.MenuStack.Push(Menus.JoinMenu);
                                break;
                            case 2:
                                State.Mode = GameMode.ExitApplication;
                                break;
                        }
                        break;

                    case Menus.JoinMenu:
                        // Starts at the loopback address; edits persist in State.JoinHost across
                        // ticks.
                        if (State.JoinHost == null)
                            State.JoinHost = "127.0.0.1";
                        // Passed by ref, so typing edits State.JoinHost directly.
                        Textbox(Fonts.Choco72, ref State.JoinHost);
                        id = Menu(Menus.JoinMenu, "\nJoin", "Cancel");

                        switch (id)
                        {
                            case 0:
                                break;
                            case 1:
                                State.MenuStack.Pop();
                                break;
                        }
                        break;
                    default:
                        throw new Exception("invalid menu");
                }
            }
        }

        /// <summary>
        /// With a menu open, draws only the dimmed in-game menu; otherwise draws a roster panel at
        /// the top-left listing every team's characters in turn order, with the current character's
        /// image under its title.
        /// </summary>
        void LayoutGame()
        {
            // Escape or Start opens the in-game menu only when no menu is already open.
            if (State.MenuStack.Count == 0)
            {
                if (input.PadPressed(Buttons.Start) || input.KeyPressed(Keys.Escape))
                    State.MenuStack.Push(Menus.InGameMenu);
            }

            if (State.MenuStack.Any())
            {
                Box(State.ClientBounds, null, OverlayColor);

                var menu = State.MenuStack.Peek();

                int id;
                switch (menu)
                {
                    case Menus.InGameMenu:
                        // Resume pops; Restart pops and returns to BeginGame; Exit requests
                        // shutdown.
                        id = Menu(Menus.InGameMenu, "Resume Game", "Restart Game", "Exit Game");
                        switch (id)
                        {
                            case 0:
                                State.MenuStack.Pop();
                                break;
                            case 1:
                                State.MenuStack.Pop();
                                State.Mode = GameMode.BeginGame;
                                break;
                            case 2:
                                State.Mode = GameMode.ExitApplication;
                                break;
                        }
                        break;
                    default:
                        throw new Exception("invalid menu");
                }
                // The roster is skipped while a menu is up.
                return;
            }

            // Max throws when there are no teams. A team emptied this tick waits for ActionSystem to
            // end the match on the next one, and has no roster to lay out until then.
            if (State.Teams.Any(team => team.Characters.Count == 0))
                return;

            // The longest team sets the number of rows.
            var maxChars = State.Teams.Select(team => team.Characters.Count()).Max();
            // Every team fills maxChars slots, so shorter teams repeat characters through the
            // modulo below: teams of 3 and 2 give 6 entries, with the smaller team's first
            // character listed twice.
            var charactersCount = State.Teams.Count * maxChars;

            #region Character Cards
            orderedCharacters.Clear();
            // Row i holds each team's i-th upcoming character, with teams rotated so the team
            // whose turn it is comes first; entry 0 is the current character. Example: two teams,
            // CurrentTurn 1, and team 1 at its turn 2 of 3 characters: entry 0 is team 1's
            // character 2, then team 0's character at its own CurrentTurn.
            for (var i = 0; i < maxChars; i++)
            {
                for (var j = 0; j < State.Teams.Count; j++)
                {
                    // Move team order on each turn
                    var teamIndex = (State.CurrentTurn + j) % State.Teams.Count;
                    // Move character order on each turn
                    var charIndex = (State.Teams[teamIndex].CurrentTurn + i) % State.Teams[teamIndex].Characters.Count;

                    orderedCharacters.Add(State.Teams[teamIndex].Characters[charIndex]);
                }
            }

            // Calculate UI size
            var size = Point.Zero;
            // Height adds the first entry's image plus each title and a 2 px gap; width is the
            // widest image or title.
            for (var i = 0; i < charactersCount; i++)
            {
                var character = orderedCharacters[i];

                if (i == 0)
                    size.Y += character.Size.Y;

                size.X = Math.Max(size.X, Math.Max(character.Size.X, (int)character.TitleSize18.X));
                size.Y += (int)character.TitleSize18.Y + 2;
            }

            // Add box padding
            size.X += 2;
            // Width gains 2 px and height loses 1 px, and the box below then adds 1 px in each
            // direction.
            size.Y -= 1;

            // Draw box
            Box(new Rectangle(Point.Zero, size + new Point(1, 1)), null, OverlayColor);
            #endregion

            // Draw characters
            var pos = Point.Zero;
            for (var i = 0; i < charactersCount; i++)
            {
                var character = orderedCharacters[i];
                // first is center
                if (i == 0)
                {
                    // Current character: its title is centred over the panel, highlighted unless
                    // between turns.
                    Label(Fonts.Choco18, character.Title,
                        new Point((size.X - (int)character.TitleSize18.X) / 2, pos.Y),
                        (State.BetweenTurns ? BorderColor : ActiveBorderColor),
                        Alignment.Start, Alignment.Start);

                    // This frame encloses both the title and the image.
                    Box(new Rectangle(0, pos.Y, size.X, (int)character.TitleSize18.Y + character.Size.Y + 1),
                        (State.BetweenTurns ? BorderColor : ActiveBorderColor), null, 1);

                    // Only image commands from the character's own display list are copied: each
                    // gets a white shader effect and is moved under the title, centred
                    // horizontally; other command types are dropped.
                    foreach (var cmd in character.GetDisplayList())
                    {
                        var c = cmd;
                        if (c.Type == CommandType.DrawImage)
                        {
                            c.ShaderEffect = new ShaderEffect(Color.White.PackedValue);
                            c.Offset += new Vector2((size.X - character.Size.X) / 2 + 1, character.TitleSize18.Y + pos.Y);
                            displayList.Add(c);
                        }
                    }

                    // The image height advances once here, matching the extra height counted when
                    // sizing.
                    pos.Y += character.Size.Y;
                }
                else
                {
                    // Other entries show only a framed title in the plain border colour.
                    Label(Fonts.Choco18, character.Title,
                        new Point((size.X - (int)character.TitleSize18.X) / 2, pos.Y),
                        BorderColor, Alignment.Start, Alignment.Start);

                    Box(new Rectangle(0, pos.Y, size.X, (int)character.TitleSize18.Y + 1),
                        BorderColor, null, 1);
                }

                pos.X = Math.Max(pos.X, Math.Max(character.Size.X, (int)character.TitleSize18.X));
                // Advances by the title height plus the same 2 px gap used when sizing.
                pos.Y += (int)character.TitleSize18.Y + 2;
            }
        }

        /// <summary>
        /// Closes any menu and names the one team with characters left, or shows Draw when none has
        /// any; Single throws if more than one team still has characters.
        /// </summary>
        void LayoutWin()
        {
            State.MenuStack.Clear();

            var winners = State.Teams.Where(c => c.Characters.Count > 0);
            var text = winners.Any() ? string.Format("{0} Win!", winners.Single().Name) : "Draw!";
            Label(Fonts.Choco36, text, null, null, Alignment.Center);
        }
    }
}
