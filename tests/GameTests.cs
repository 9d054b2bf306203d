/*
 * Drives Game1 end to end: each fact pairs with an iterator script that Play runs inside a fresh
 * game. Scripts feed finger events and Back presses through PhoneInput, then read and write
 * Game1's private fields by reflection through Field, Get and Set to check screens, positions,
 * scores and lives. Tap and Back return the number of frames their input needs, so a script yields
 * their result to wait just long enough. All tests share the game and input fields, which each
 * Play replaces, so parallel runs are disabled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Block_Smasher.Tests
{
    /// <summary>
    /// Each test runs Game1's real loop, joined as Program.Main joins it, and plays a script in
    /// it: the script resumes after Game1's update of each frame, or later when it yields a count
    /// of frames to wait.
    /// </summary>
    public class GameTests
    {
        /// <summary>
        /// Assigned by each Play and read by Get, Set, Screen and Blocks, so those helpers only
        /// work while a script is running.
        /// </summary>
        Game1 game;
        PhoneInput input;

        /// <summary>
        /// Steps through a script once per Update, skipping as many frames as the last yielded int
        /// asks for.
        /// </summary>
        class Script : GameComponent
        {
            readonly IEnumerator<object> steps;
            /// <summary>
            /// Frames still to skip before the next step; yielding 2 at update k skips updates k+1
            /// and k+2 and resumes at k+3.
            /// </summary>
            int wait;
            /// <summary>
            /// Set only when the enumerator runs out, so Play can tell a finished script from a
            /// game that exited first.
            /// </summary>
            public bool Finished;

            public Script(Game game, IEnumerable<object> steps) : base(game)
            {
                this.steps = steps.GetEnumerator();
            }

            public override void Update(GameTime gameTime)
            {
                if (wait > 0)
                    wait--;
                else if (steps.MoveNext())
                    wait = steps.Current as int? ?? 0;
                else
                {
                    // Set before Exit, so the flag is already true when Run returns to Play.
                    Finished = true;
                    Game.Exit();
                }
            }
        }

        [DllImport("libSDL2-2.0.so.0")]
        static extern int SDL_SetHint(string name, string value);

        /// <summary>
        /// Lets a test hold the pad's button down across frames directly, which PhoneInput.Back
        /// never does.
        /// </summary>
        [DllImport("libSDL2-2.0.so.0")]
        static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);

        // One process runs many games, which the program never does. Three things make that
        // work here: EGL, since Mesa's GLX crashes when a second game opens its window; libGL
        // kept loaded, since MonoGame keeps the GL functions it found in the first game (SDL
        // forgets its hints when a game ends, so each game sets EGL again); and MonoGame's UI
        // thread set to this test's, since xunit may run the next test on another thread.
        // Fails unless the script runs to its end, or, when the game is to end first, it does.
        void Play(IEnumerable<object> script, bool gameEnds = false)
        {
            SDL_SetHint("SDL_VIDEO_X11_FORCE_EGL", "1");
            NativeLibrary.Load("libGL.so.1");
            typeof(Game).Assembly.GetType("Microsoft.Xna.Framework.Threading").GetField("_mainThreadId", BindingFlags.NonPublic | BindingFlags.Static)
                .SetValue(null, Environment.CurrentManagedThreadId);
            using (game = new Game1())
            {
                game.Components.Add(input = new PhoneInput(game));
                var player = new Script(game, script);
                game.Components.Add(player);
                // Zero sleep keeps frames running at full rate even when the test window is not
                // focused.
                game.InactiveSleepTime = TimeSpan.Zero;
                game.Run();
                Assert.Equal(!gameEnds, player.Finished);
            }
        }

        /// <summary>
        /// GetField gives null for an unknown name, so a misspelt field surfaces as a
        /// NullReferenceException in Get or Set.
        /// </summary>
        static FieldInfo Field(string name) => typeof(Game1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
        T Get<T>(string name) => (T)Field(name).GetValue(game);
        void Set(string name, object value) => Field(name).SetValue(game, value);
        /// <summary>
        /// Compared as text, such as "Title", "Level1", "Paused" or "End".
        /// </summary>
        string Screen => Field("mCurrentScreen").GetValue(game).ToString();
        /// <summary>
        /// Returns Game1's own list, so KeepOneBlock and the asserts see and change the live
        /// blocks.
        /// </summary>
        List<Vector2> Blocks => Get<List<Vector2>>("mEnemyPosList");

        // A tap's press and release each take a frame to reach Game1, and one more to be seen.
        int Tap(float x, float y)
        {
            input.Touch(TouchLocationState.Pressed, new Vector2(x, y));
            input.Touch(TouchLocationState.Released, new Vector2(x, y));
            return 2;
        }

        int Back()
        {
            // Returns 2 like Tap: one frame for the queued press to reach the pad, one for Game1
            // to act on it.
            input.Back();
            return 2;
        }

        // Leaves only the first block, in all three lists.
        void KeepOneBlock()
        {
            // The three lists are parallel by index, so trimming each from index 1 keeps the same
            // block in all of them; lists with one item or none are left unchanged.
            foreach (string name in new[] { "mEnemyList", "mEnemyPosList", "mBlockRecList" })
            {
                IList list = Get<IList>(name);
                while (list.Count > 1)
                    list.RemoveAt(1);
            }
        }

        // Sends the ball left into the first block.
        void AimAtFirstBlock()
        {
            // On level 1 the first block is at (120,50), so the ball starts at (140,60) and a step
            // of 12 to the left reaches it in the next frame.
            Set("mBallPos", Blocks[0] + new Vector2(20, 10));
            Set("ballVelocity", new Vector2(-12, 0));
        }

        /// <summary>
        /// Sixteen blocks in two columns of eight, inner column first, rows 50 apart from y 50;
        /// with inner 120 and outer 160, blocks[3] is (120,200) and blocks[11] is (160,200).
        /// </summary>
        static void AssertLayout(List<Vector2> blocks, int inner, int outer)
        {
            Assert.Equal(16, blocks.Count);
            for (int i = 0; i < 8; i++)
            {
                Assert.Equal(new Vector2(inner, (i + 1) * 50), blocks[i]);
                Assert.Equal(new Vector2(outer, (i + 1) * 50), blocks[i + 8]);
            }
        }

        [Fact]
        public void StartsOnTheTitleScreenWithItsContentLoaded() => Play(Start());

        IEnumerable<object> Start()
        {
            // One frame gives Game1 time to load its content and complete an update before
            // anything is read.
            yield return 1;
            Assert.Equal("Title", Screen);
            Assert.Equal(800, game.GraphicsDevice.PresentationParameters.BackBufferWidth);
            Assert.Equal(480, game.GraphicsDevice.PresentationParameters.BackBufferHeight);
            Assert.NotNull(Get<Texture2D>("mTitle"));
            Assert.NotNull(Get<SpriteFont>("font1"));
        }

        [Fact]
        public void TapInTheStartAreaStartsLevelOne() => Play(StartGame());

        IEnumerable<object> StartGame()
        {
            // (100,100) is outside the start area, so the title stays.
            yield return Tap(100, 100);
            Assert.Equal("Title", Screen);
            yield return Tap(300, 300);
            Assert.Equal("Level1", Screen);
            AssertLayout(Blocks, 120, 160);
            Assert.Equal(new Vector2(760, 420), Get<Vector2>("mPlayerPos"));
            Assert.Equal(new Vector2(350, 20), Get<Vector2>("mBallPos"));
            Assert.False(Get<bool>("gameStart"));
            Assert.Equal(0, Get<int>("Score"));
            Assert.Equal(3, Get<int>("Lives"));
        }

        [Fact]
        public void TapOnStartLaunchesTheBallInOneOfEightDirections() => Play(Launch());

        IEnumerable<object> Launch()
        {
            // The first tap only starts level 1 with the ball still; the second tap at the same
            // spot launches it.
            yield return Tap(300, 300);
            Assert.Equal(Vector2.Zero, Get<Vector2>("ballVelocity"));
            yield return Tap(300, 300);
            Assert.True(Get<bool>("gameStart"));
            Vector2 velocity = Get<Vector2>("ballVelocity");
            // Two magnitude pairs, 12 by 12 or 15 by 9, each with four sign combinations, make the
            // eight directions.
            Assert.True(Math.Abs(velocity.X) == 12 && Math.Abs(velocity.Y) == 12 || Math.Abs(velocity.X) == 15 && Math.Abs(velocity.Y) == 9, velocity.ToString());
            Vector2 before = Get<Vector2>("mBallPos");
            // A null yield resumes after one frame, enough for the launched ball to have moved.
            yield return null;
            Assert.NotEqual(before, Get<Vector2>("mBallPos"));
        }

        [Fact]
        public void DragMovesThePaddleWithinItsRange() => Play(Drag());

        IEnumerable<object> Drag()
        {
            yield return Tap(300, 300);
            // Pressed and Moved are fed one per frame, so waiting 2 lets both arrive; x stays at
            // 760 while finger y 300 puts the paddle at y 320.
            input.Touch(TouchLocationState.Pressed, new Vector2(700, 400));
            input.Touch(TouchLocationState.Moved, new Vector2(700, 300));
            yield return 2;
            Assert.Equal(new Vector2(760, 320), Get<Vector2>("mPlayerPos"));
            input.Touch(TouchLocationState.Moved, new Vector2(650, 0));
            yield return 1;
            Assert.Equal(new Vector2(760, 20), Get<Vector2>("mPlayerPos"));
            // A finger at y 600 leaves the paddle at y 420, and the release queued behind it is
            // covered by the same wait of 2.
            input.Touch(TouchLocationState.Moved, new Vector2(700, 600));
            input.Touch(TouchLocationState.Released, new Vector2(700, 600));
            yield return 2;
            Assert.Equal(new Vector2(760, 420), Get<Vector2>("mPlayerPos"));
        }

        [Fact]
        public void BallSmashesABlockAndBouncesOffWallsAndPaddle() => Play(Smash());

        IEnumerable<object> Smash()
        {
            yield return Tap(300, 300);
            // Moving 12 to the left from (175,55) hits the outer block at (160,50), index 8 in the
            // level 1 layout.
            Set("mBallPos", new Vector2(175, 55));
            Set("ballVelocity", new Vector2(-12, 0));
            yield return null;
            Assert.Equal(15, Blocks.Count);
            Assert.DoesNotContain(new Vector2(160, 50), Blocks);
            Assert.Equal(15, Get<List<Texture2D>>("mEnemyList").Count);
            List<Rectangle> boxes = Get<List<Rectangle>>("mBlockRecList");
            // After the removal, the remaining rectangles must still line up with the positions
            // index by index.
            for (int i = 0; i < Blocks.Count; i++)
                Assert.Equal(new Point((int)Blocks[i].X, (int)Blocks[i].Y), boxes[i].Location);
            Assert.Equal(10, Get<int>("Score"));
            Assert.Equal(12, Get<Vector2>("ballVelocity").X);

            // Top wall, bottom wall, left wall, then the paddle at (760,420).
            var bounces = new[]
            {
                (new Vector2(500, 10), new Vector2(6, -6), new Vector2(6, 6)),
                (new Vector2(500, 445), new Vector2(6, 6), new Vector2(6, -6)),
                (new Vector2(10, 200), new Vector2(-6, 0), new Vector2(6, 0)),
                (new Vector2(745, 430), new Vector2(6, 0), new Vector2(-6, 0)),
            };
            // Each case sets position and velocity, waits one frame, and expects only the
            // component aimed at the wall or paddle to flip.
            foreach (var (position, velocity, after) in bounces)
            {
                Set("mBallPos", position);
                Set("ballVelocity", velocity);
                yield return null;
                Assert.Equal(after, Get<Vector2>("ballVelocity"));
            }
        }

        [Fact]
        public void BallPastThePaddleCostsALifeAndTheLastOneEndsTheGame() => Play(LoseLives());

        IEnumerable<object> LoseLives()
        {
            yield return Tap(300, 300);
            // (805,200) is past the paddle column at x 760; after the life is lost the ball
            // restarts at (350,20) and has already stepped 12 to the right, hence 362.
            Set("mBallPos", new Vector2(805, 200));
            Set("ballVelocity", new Vector2(12, 0));
            yield return null;
            Assert.Equal(2, Get<int>("Lives"));
            Assert.Equal(new Vector2(362, 20), Get<Vector2>("mBallPos"));
            Assert.Equal("Level1", Screen);

            Set("Score", 30);
            Set("Lives", 1);
            Set("mBallPos", new Vector2(805, 200));
            yield return 1;
            Assert.Equal(0, Get<int>("Lives"));
            Assert.Equal("End", Screen);
            // At 0 lives the total is the score itself.
            Assert.Equal(1, Get<int>("Multiplier"));
        }

        [Fact]
        public void ClearingALevelPlacesTheNextAndClearingLevelThreeEnds() => Play(ClearLevels());

        IEnumerable<object> ClearLevels()
        {
            // Starts a game and launches the ball.
            yield return Tap(300, 300);
            yield return Tap(300, 300);
            // Each tuple gives the level number, the screen name and the x of the inner and outer
            // columns.
            var layouts = new[] { (2, "Level2", 210, 240), (3, "Level3", 250, 290) };
            foreach (var (level, screen, inner, outer) in layouts)
            {
                // Read before the clear, so the rise of 3 per level can be checked.
                int speed = Get<int>("speed");
                KeepOneBlock();
                AimAtFirstBlock();
                yield return null;
                Assert.Equal(level, Get<int>("Level"));
                Assert.Equal(speed + 3, Get<int>("speed"));
                Assert.Equal(screen, Screen);
                AssertLayout(Blocks, inner, outer);
                // Moved clear of the blocks so the level's first frame has nothing to hit.
                Set("mBallPos", new Vector2(600, 300));
                yield return null;
                // The level's first frame starts the ball again from (350,20), 3 faster than it hit the block.
                Assert.Equal(new Vector2(365, 20), Get<Vector2>("mBallPos"));
            }
            // Clearing level 3's last block ends the game instead of placing another layout.
            KeepOneBlock();
            AimAtFirstBlock();
            yield return null;
            Assert.Equal("End", Screen);

            // Replay starts afresh: the ball waits for Start, and levels 2 and 3 re-centre it again.
            yield return Tap(150, 400);
            Assert.False(Get<bool>("gameStart"));
            Assert.Equal(Vector2.Zero, Get<Vector2>("ballVelocity"));
            Assert.False(Get<bool>("resetBall"));
            Assert.False(Get<bool>("resetBall2"));
        }

        [Fact]
        public void BackPausesAndResumeQuitAndBackLeaveThePause() => Play(Pause());

        IEnumerable<object> Pause()
        {
            yield return Tap(300, 300);
            // A nonzero velocity makes it visible whether the pause freezes the ball.
            Set("ballVelocity", new Vector2(12, 12));
            // Back held down for some frames, as a game pad's can be, pauses and no more.
            IntPtr pad = (IntPtr)typeof(PhoneInput).GetField("joystick", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(input);
            // Button 4 is the button PhoneInput uses for Back, and four frames is long enough that
            // a toggle on every frame would end unpaused.
            SDL_JoystickSetVirtualButton(pad, 4, 1);
            yield return 4;
            Assert.Equal("Paused", Screen);
            SDL_JoystickSetVirtualButton(pad, 4, 0);
            Vector2 frozen = Get<Vector2>("mBallPos");
            yield return 3;
            Assert.Equal(frozen, Get<Vector2>("mBallPos"));
            // Set before Resume, to show the screen that Resume returns to follows the Level
            // field.
            Set("Level", 2);
            // (150,400) on the pause screen is Resume.
            yield return Tap(150, 400);
            Assert.Equal("Level2", Screen);

            yield return Back();
            Assert.Equal("Paused", Screen);
            // Back from the pause screen goes to the title rather than resuming.
            yield return Back();
            Assert.Equal("Title", Screen);

            yield return Tap(300, 300);
            yield return Back();
            Set("Score", 40);
            Set("Lives", 1);
            KeepOneBlock();
            // (600,400) on the pause screen is Quit; the asserts below check that it resets score,
            // lives, level, layout and ball.
            yield return Tap(600, 400);
            Assert.Equal("Title", Screen);
            Assert.Equal(0, Get<int>("Score"));
            Assert.Equal(3, Get<int>("Lives"));
            Assert.Equal(1, Get<int>("Level"));
            AssertLayout(Blocks, 120, 160);
            Assert.Equal(new Vector2(350, 20), Get<Vector2>("mBallPos"));
        }

        [Fact]
        public void EndScreenTotalsTheScoreAndOffersReplayTitleAndBack() => Play(End());

        IEnumerable<object> End()
        {
            yield return Tap(300, 300);
            Set("Score", 120);
            // With 2 lives left, finishing level 3 should show a multiplier of 2.
            Set("Lives", 2);
            Set("Level", 3);
            KeepOneBlock();
            AimAtFirstBlock();
            yield return 1;
            Assert.Equal("End", Screen);
            Assert.Equal(2, Get<int>("Multiplier"));

            // Replay goes straight to level 1 with a fresh state, skipping the title.
            yield return Tap(150, 400);
            Assert.Equal("Level1", Screen);
            Assert.Equal(1, Get<int>("Level"));
            Assert.Equal(0, Get<int>("Score"));
            Assert.Equal(3, Get<int>("Lives"));
            AssertLayout(Blocks, 120, 160);

            // The first pass leaves the End screen with the button at (600,400), the second with
            // Back.
            foreach (bool byButton in new[] { true, false })
            {
                Set("Score", 50);
                Set("Lives", 1);
                // With one life left, a ball past the paddle ends the game in one frame.
                Set("mBallPos", new Vector2(805, 200));
                yield return null;
                Assert.Equal("End", Screen);
                yield return byButton ? Tap(600, 400) : Back();
                Assert.Equal("Title", Screen);
                Assert.Equal(0, Get<int>("Score"));
                // Starts level 1 again so the next pass begins from a running game.
                yield return Tap(300, 300);
            }
        }

        [Fact]
        public void BackOnTheTitleEndsTheProgram() => Play(ExitGame(), gameEnds: true);

        IEnumerable<object> ExitGame()
        {
            yield return Back();
            // Gives the game ten frames to exit; Run should return before the script reaches its
            // end.
            yield return 10;
        }
    }
}
