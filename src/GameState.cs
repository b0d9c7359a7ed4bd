/*
 * Holds what Game and every system share: screen and world bounds, mode, menu stack, debug flags,
 * teams and turn, pause factor and stats. Entity changes are only queued here, into two sets owned
 * by Game, which applies them after each step.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using thaums.GUI;

namespace thaums {
    class GameState {
        public Rectangle ClientBounds;
        public Rectangle WorldBounds;
        public Matrix WorldTransform;
        public GameMode Mode;
        public Stack<Menus> MenuStack;
        public bool DebugOverlay;
        public bool DebugSlowTime;
        public bool DebugToggleVsync;

        public IReadOnlyList<Team> Teams;
        public int CurrentTurn;
        public bool BetweenTurns;
        public double WinCountdown;
        public string JoinHost;

        readonly HashSet<IEntity> pendingAdditions;
        readonly HashSet<IEntity> pendingRemovals;

        public double PauseFactor;
        public SimStats Stats;

        public GameState(HashSet<IEntity> pendingAdditions, HashSet<IEntity> pendingRemovals) {
            this.pendingAdditions = pendingAdditions;
            this.pendingRemovals = pendingRemovals;
            this.Stats = new SimStats();
            this.MenuStack = new Stack<Menus>();
        }

        /// <summary>
        /// Returns false when the entity is already queued.
        /// </summary>
        public bool AddEntity(IEntity entity) { return this.pendingAdditions.Add(entity); }

        public bool RemoveEntity(IEntity entity) { return this.pendingRemovals.Add(entity); }
    }
}
