/*
 * Base for systems that act on one entity type. NotifyAdded keeps only entities of type T in a
 * private list, then calls the OnAdded hook; NotifyRemoved drops them with no hook. Subclasses
 * read the list through the read-only Entities view.
 */
using System.Collections.Generic;

namespace thaums {
    abstract class System<T> : ISystem where T:IEntity {

        readonly List<T> entities;
        protected readonly GameState State;

        protected IReadOnlyList<T> Entities {
            get { return this.entities; }
        }

        public System(GameState state) {
            this.entities = new List<T>();
            this.State = state;
        }

        public void NotifyAdded(IEntity entity) {
            if (entity is T) {
                this.entities.Add((T)entity);
                this.OnAdded((T)entity);
            }
        }

        protected virtual void OnAdded(T entity) { }

        public void NotifyRemoved(IEntity entity) {
            if (entity is T)
                this.entities.Remove((T)entity);
        }
        
        public virtual void FixedUpdate() { }

        public virtual void SyncUpdate(double elapsedSeconds, float accumulatedFraction) { }
    }
}
