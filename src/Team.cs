/*
 * Builds a team from a Cabal template: it takes the template's name and the given controller and
 * creates three Wizards from a shuffled copy of the member names. Every template therefore needs
 * at least three members. CurrentTurn picks ActiveCharacter by index into Characters.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using thaums.Action;

namespace thaums {
    class Team {
        /// <summary>
        /// Each template here has three to six members; Game shuffles these and uses the first two.
        /// </summary>
        public static Cabal[] Templates = new Cabal[] {
            new Cabal { Name = "Complacency of the Learned", Members = new [] { "Zazzerpan", "Calmasis", "Frigglish", "Smarny", "Ockite", "Gastrell" } },
            new Cabal { Name = "The Istari", Members = new []{ "Saruman", "Gandalf", "Radagast", "Alatar", "Pallando" } },
            new Cabal { Name = "Hogwarts", Members = new[] { "Potter", "Malfoy", "Weasley", "Granger", "Riddle" } },
            new Cabal { Name = "Daughters of Chaos", Members = new[] { "Quelaag", "Quelana", "Quelaan" } },
            new Cabal { Name = "Reliance Sect", Members = new[] { "Meng Hao", "Fatty Lu", "Chen Fan", "Xu Qing" } }
        };

        public string Name { get; }
        public PlayerIndex? Controller { get; }
        public List<IActive> Characters { get; }
        public int CurrentTurn { get; set; }
        
        public Team(Cabal template, int tex, PlayerIndex? controller) {
            this.Name = template.Name;
            this.Controller = controller;
            var members = RNG.Shuffle(template.Members);

            this.Characters = new List<IActive>();
            this.Characters.Add(new Entities.Wizard(this, members[0], tex));
            this.Characters.Add(new Entities.Wizard(this, members[1], tex));
            this.Characters.Add(new Entities.Wizard(this, members[2], tex));
        }

        /// <summary>
        /// CurrentTurn must stay from 0 to 2, since Characters holds exactly three.
        /// </summary>
        public IActive ActiveCharacter { get { return this.Characters[CurrentTurn]; } }

        public class Cabal {
            public string Name;
            public string[] Members;
        }
    }
}
