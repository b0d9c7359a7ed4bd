using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using thaums.GUI;
using thaums.Render;
using Xunit;

namespace thaums.Tests
{
    /// <summary>
    /// The real game, made once and run on a thread of its own, because OpenGL answers only the
    /// thread that made its context; each test hands its body to Run.
    /// </summary>
    public sealed class GameFixture : IDisposable
    {
        private readonly BlockingCollection<System.Action> work = new BlockingCollection<System.Action>();
        private readonly Thread thread;
        internal TestGame Game;

        public GameFixture()
        {
            thread = new Thread(() =>
            {
                foreach (var action in work.GetConsumingEnumerable())
                    action();
            });
            thread.Start();
            Run(() =>
            {
                Game = new TestGame();
                Game.RunOneFrame();
                // Away from the menus, which follow the mouse.
                Mouse.SetPosition(0, 0);
            });
        }

        internal void Run(System.Action body)
        {
            ExceptionDispatchInfo error = null;
            using (var done = new ManualResetEventSlim())
            {
                work.Add(() =>
                {
                    try { body(); }
                    catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                    done.Set();
                });
                done.Wait();
            }
            error?.Throw();
        }

        public void Dispose()
        {
            Run(() => Game.Dispose());
            work.CompleteAdding();
            thread.Join();
        }
    }

    [CollectionDefinition("game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }

    /// <summary>
    /// Drives the game as its own loop does, one fixed tick per Update and a Draw after it, with
    /// the keys that a test holds down.
    /// </summary>
    internal class TestGame : Game
    {
        internal GameState State => (GameState)Private(typeof(Game), this, "state");
        internal List<IEntity> Entities => (List<IEntity>)Private(typeof(Game), this, "entities");
        internal List<RenderTarget2D> MaskBuffers => (List<RenderTarget2D>)Private(typeof(Game), this, "maskBuffers");
        internal UISystem UI => ((List<ISystem>)Private(typeof(Game), this, "systems")).OfType<UISystem>().Single();

        internal static object Private(Type type, object owner, string name)
        {
            return type.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>
        /// The texts that the interface laid out in the last tick, in order.
        /// </summary>
        internal string[] Texts()
        {
            return ((List<DisplayCommand>)Private(typeof(UISystem), UI, "displayList"))
                .Where(command => command.Type == CommandType.DrawText).Select(command => command.CommandParam2).ToArray();
        }

        internal void Ticks(int count, params Keys[] held)
        {
            typeof(Keyboard).GetMethod("SetKeys", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { new List<Keys>(held) });
            for (var i = 0; i < count; i++)
            {
                var time = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(SIM_SPF));
                Update(time);
                Draw(time);
            }
        }

        /// <summary>
        /// A key pressed for one tick and released for the next.
        /// </summary>
        internal void Press(params Keys[] keys)
        {
            foreach (var key in keys)
            {
                Ticks(1, key);
                Ticks(1);
            }
        }

        /// <summary>
        /// Starts a fresh match or backdrop and lets the wizards settle on their platforms.
        /// </summary>
        internal void Begin(GameMode mode)
        {
            State.MenuStack.Clear();
            State.Mode = mode;
            Ticks(60);
        }

        internal IEnumerable<T> All<T>() => Entities.OfType<T>();
    }
}
