/*
 * A wizard character: a sprite that collides with terrain, counts as a character and carries its
 * team, its name and the name's measured sizes. Its display list turns the sprite to face its
 * horizontal motion and draws the name above it, drawn twice when the wizard is active.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using thaums.Action;
using thaums.Physics;
using thaums.Render;

namespace thaums.Entities
{
    internal class Wizard : Sprite, IActive
    {
        public override bool IsCharacter
        {
            get
            {
                return true;
            }
        }

        public override bool CollidesWithTerrain
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Fixed mass of 600 and friction of 900, as IPhysical requires.
        /// </summary>
        public float Mass
        {
            get
            {
                return 600;
            }
        }

        public float Friction
        {
            get
            {
                return 900;
            }
        }

        public Team Team
        {
            get;
        }

        public string Title
        {
            get;
        }

        public bool IsActive
        {
            get;
            set;
        }

        public bool IsDead
        {
            get;
            set;
        }

        public Vector2 TitleSize12
        {
            get;
        }

        public Vector2 TitleSize18
        {
            get;
        }

        public Wizard(Team team, string name, int texture) : base(texture)
        {
            Team = team;
            Title = name;
            // Name sizes are measured once here, since Title has no setter and cannot change after
            // construction.
            TitleSize12 = Content.Fonts.Data[Content.Fonts.Choco12].MeasureString(name);
            TitleSize18 = Content.Fonts.Data[Content.Fonts.Choco18].MeasureString(name);
        }

        public override IEnumerable<DisplayCommand> GetDisplayList()
        {
            // A dead zone of ±10 keeps the last facing while horizontal speed stays between -10
            // and 10.
            if (Velocity.X < -10 && Flipped)
                Flipped = false;
            else if (Velocity.X > 10 && !Flipped)
                Flipped = true;

            foreach (var displayCommand in base.GetDisplayList())
                yield return displayCommand;

            // Centres the name over the sprite, one text height above it; e.g. Size.X 32 and a
            // text width of 40 give x = 16 - 20 = -4.
            yield return DisplayCommand.WorldText(Content.Fonts.Choco12, Title, new Vector2(Size.X / 2 - TitleSize12.X / 2, -TitleSize12.Y));

            // An active wizard gets a second copy shifted one pixel right and down, thickening its
            // name.
            if (IsActive)
                yield return DisplayCommand.WorldText(Content.Fonts.Choco12, Title, new Vector2(Size.X / 2 - TitleSize12.X / 2 + 1, 1 - TitleSize12.Y));
        }

        public override string ToString()
        {
            return $"Wizard('{Title}')";
        }
    }
}
