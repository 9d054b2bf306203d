/*
 * Runs a single-screen block-breaking game. A paddle on the right is dragged by touch, the ball
 * bounces off the left, top and bottom margins, and each block the ball strikes is removed for 10
 * points. Update and Draw both dispatch on mCurrentScreen, and the three level screens share the
 * same update and draw code, differing only in the block layout that Reset builds from Level.
 * Restart, Reset and ResetBall are called together, in that order, because Reset picks its layout
 * from the Level that Restart sets. Clearing every block advances Level, and losing all lives or
 * clearing the third level leads to the end screen, which shows the score multiplied by the lives
 * left, or by one when none remain.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Input.Touch;

namespace Block_Smasher
{
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;

        Texture2D mBackground;
        Texture2D mTitle;
        Texture2D mEnd;
        Texture2D mPaused;
        /// <summary>
        /// Top-left origin at which the full-screen background, title, pause and end images are
        /// drawn.
        /// </summary>
        Vector2 mPosition = new Vector2(0, 0);

        Texture2D mPlayerBlock;
        Vector2 mPlayerPos;

        Texture2D mEnemyBlock;
        Vector2 mEnemyPos;

        Texture2D mBall;
        Vector2 mBallPos;

        Texture2D mStart;
        /// <summary>
        /// Where the start prompt is drawn; the start hit box in UpdateGame (200..500 by 200..460)
        /// is fixed and not derived from this position.
        /// </summary>
        Vector2 mStartPos;

        /// <summary>
        /// Runs 1 to 3 while playing; clearing level 3 makes it 4, which ends the game.
        /// </summary>
        int Level;
        int Lives;
        /// <summary>
        /// Set by UpdateEnd from Lives (1 when Lives is 0) and multiplied into the total shown by
        /// DrawEnd.
        /// </summary>
        int Multiplier;
        int Score;

        /// <summary>
        /// Magnitude InitBall uses per axis; InitBall sets it to 12 itself, so the values Restart
        /// and level-ups give it never reach the ball.
        /// </summary>
        int speed;
        /// <summary>
        /// Pixels per frame in whole numbers, zero until the start prompt is touched.
        /// </summary>
        Vector2 ballVelocity = Vector2.Zero;

        /// <summary>
        /// Let the Level2 and Level3 screens return the ball to its start point only on their first
        /// frame; Restart clears both for a new game.
        /// </summary>
        bool resetBall;
        bool resetBall2;

        SpriteFont font1;

        /// <summary>
        /// Parallel lists: index i of each describes the same block, so a removal must hit the same
        /// index in all three.
        /// </summary>
        List<Texture2D> mEnemyList = new List<Texture2D>();
        List<Vector2> mEnemyPosList = new List<Vector2>();
        List<Rectangle> mBlockRecList = new List<Rectangle>();


        /// <summary>
        /// Score text position; livesPos is reused for the total on the end screen.
        /// </summary>
        Vector2 fontPos = new Vector2(300, 20);
        Vector2 livesPos = new Vector2(300, 40);


        /// <summary>
        /// Set by the first start touch and cleared only by Restart, so it stays true across levels
        /// and InitBall runs once per game.
        /// </summary>
        bool gameStart;

        /// <summary>
        /// Back as it was last frame, so a held Back counts as one press.
        /// </summary>
        ButtonState mLastBack;

        /// <summary>
        /// Level1 to Level3 all run the same gameplay code; Paused draws the current level under
        /// the pause image.
        /// </summary>
        enum ScreenState
        {
            Title,
            Level1,
            Level2,
            Level3,
            Paused,
            End
        }
        ScreenState mCurrentScreen;

        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
            // 333333 ticks is about 33.3 ms, so Update is targeted at roughly 30 times a second,
            // and every per-frame velocity is tied to that rate.
            this.TargetElapsedTime = TimeSpan.FromTicks(333333);
            this.InactiveSleepTime = TimeSpan.FromSeconds(1);
        }

        protected override void Initialize()
        {
            // FreeDrag gestures drive only the paddle in UpdatePlayer; the button screens read raw
            // touch state instead.
            TouchPanel.EnabledGestures = GestureType.FreeDrag;
            TouchPanel.DisplayOrientation = DisplayOrientation.LandscapeLeft; 
            mCurrentScreen = ScreenState.Title;
            base.Initialize();
        }

        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which can be used to draw textures.
            spriteBatch = new SpriteBatch(GraphicsDevice);

            mBackground = Content.Load<Texture2D>("Images/Background");
            mTitle = Content.Load<Texture2D>("Images/Title2");
            mEnd = Content.Load<Texture2D>("Images/End");
            mPaused = Content.Load<Texture2D>("Images/Paused");

            mPlayerBlock = Content.Load<Texture2D>("Sprites/PlayerBlock");
            mEnemyBlock = Content.Load<Texture2D>("Sprites/EnemyBlock");
            mBall = Content.Load<Texture2D>("Sprites/GoldBall");

            mStart = Content.Load<Texture2D>("Images/Start");

            font1 = Content.Load<SpriteFont>("Font1");

 

            // Order matters: Reset places blocks by Level and adds copies of mEnemyBlock, so it
            // needs Restart's Level and the textures loaded above.
            Restart();
            Reset();
            ResetBall();
        }

        //Restarts game variables
        private void Restart()
        {
            Level = 1;
            Lives = 3;
            Score = 0;
            speed = 6;
            Multiplier = 0;
            gameStart = false;
            resetBall = false;
            resetBall2 = false;
            ballVelocity = Vector2.Zero;

        }
        //Resets ball for level
        private void ResetBall()
        {
            // Y 20 is not below the top margin of 20, so Collisions does not flip the ball on its
            // first frame here.
            mBallPos = new Vector2(350, 20);
        }
        //Reset blocks for each level
        private void Reset()
        {
            // The paddle returns here at every level; Y 420 equals UpdatePlayer's lower bound when
            // the viewport is 800 wide.
            mPlayerPos = new Vector2(760, 420);
            mStartPos = new Vector2(350, 200);

           //Clears each list before reset
            mEnemyList.Clear();
            mEnemyPosList.Clear();
            mBlockRecList.Clear();

            // Sixteen blocks share one texture; the layout loops below split this count in half.
            mEnemyList.Add(mEnemyBlock);
            mEnemyList.Add(mEnemyBlock);
            mEnemyList.Add(mEnemyBlock);
            mEnemyList.Add(mEnemyBlock);
            mEnemyList.Add(mEnemyBlock);
            mEnemyList.Add(mEnemyBlock);
            mEnemyList.Add(mEnemyBlock);
            mEnemyList.Add(mEnemyBlock);
            mEnemyList.Add(mEnemyBlock);
            mEnemyList.Add(mEnemyBlock);
            mEnemyList.Add(mEnemyBlock);
            mEnemyList.Add(mEnemyBlock);
            mEnemyList.Add(mEnemyBlock);
            mEnemyList.Add(mEnemyBlock);
            mEnemyList.Add(mEnemyBlock);
            mEnemyList.Add(mEnemyBlock);

            // These placeholders give the position list 16 slots; the layout loops overwrite every
            // slot for Levels 1 to 3, and for any other Level the slots keep mEnemyPos.
            mEnemyPosList.Add(mEnemyPos);
            mEnemyPosList.Add(mEnemyPos);
            mEnemyPosList.Add(mEnemyPos);
            mEnemyPosList.Add(mEnemyPos);
            mEnemyPosList.Add(mEnemyPos);
            mEnemyPosList.Add(mEnemyPos);
            mEnemyPosList.Add(mEnemyPos);
            mEnemyPosList.Add(mEnemyPos);
            mEnemyPosList.Add(mEnemyPos);
            mEnemyPosList.Add(mEnemyPos);
            mEnemyPosList.Add(mEnemyPos);
            mEnemyPosList.Add(mEnemyPos);
            mEnemyPosList.Add(mEnemyPos);
            mEnemyPosList.Add(mEnemyPos);
            mEnemyPosList.Add(mEnemyPos);
            mEnemyPosList.Add(mEnemyPos);

            //Sets position of each block

            if (Level == 1)
            {
                // Two columns of eight: indices 0-7 get y = (i+1)*50 and indices 8-15 get y =
                // (i-7)*50, so both columns run from 50 to 400; e.g. i = 3 gives (120, 200) and i
                // = 11 gives (160, 200).
                for (int i = 0; i < mEnemyPosList.Count / 2; i++)
                {
                    mEnemyPosList[i] = new Vector2(120, (i + 1) * 50);
                }
            }

            for (int i = mEnemyPosList.Count / 2; i < mEnemyPosList.Count; i++)
            {
                if (Level == 1)
                {
                    mEnemyPosList[i] = new Vector2(160, (i - 7) * 50);
                }
            }

            // Later levels shift the same two columns right, toward the paddle: 210 and 240 for
            // Level 2, 250 and 290 for Level 3.
            if (Level == 2)
            {
                for (int i = 0; i < mEnemyPosList.Count / 2; i++)
                {
                    mEnemyPosList[i] = new Vector2(210, (i + 1) * 50);
                }
            }

            for (int i = mEnemyPosList.Count / 2; i < mEnemyPosList.Count; i++)
            {
                if (Level == 2)
                {
                    mEnemyPosList[i] = new Vector2(240, (i - 7) * 50);
                }
            }

            if (Level == 3)
            {
                for (int i = 0; i < mEnemyPosList.Count / 2; i++)
                {
                    mEnemyPosList[i] = new Vector2(250, (i + 1) * 50);
                }
            }

            for (int i = mEnemyPosList.Count / 2; i < mEnemyPosList.Count; i++)
            {
                if (Level == 3)
                {
                    mEnemyPosList[i] = new Vector2(290, (i - 7) * 50);
                }
            }

        }


        protected override void UnloadContent()
        {

        }

        protected override void Update(GameTime gameTime)
        {
            switch (mCurrentScreen)
            {
                case ScreenState.Title:
                    UpdateTitle();
                    break;

                case ScreenState.Level1:
                    UpdateLevel1(gameTime);
                    break;

                case ScreenState.Level2:
                    if (!resetBall)
                    {
                        // Moves only the ball's position back to its start on the first Level2
                        // frame; its velocity from the previous level is kept.
                        ResetBall();
                        resetBall = true;
                    }
                    UpdateLevel1(gameTime);
                    break;

                case ScreenState.Level3:
                    if (!resetBall2)
                    {
                        ResetBall();
                        resetBall2 = true;
                    }
                    UpdateLevel1(gameTime);
                    break;

                case ScreenState.Paused:
                    UpdatePaused();
                    break;

                case ScreenState.End:
                    UpdateEnd();
                    break;
            }
            // Recorded after the screen handlers run, so each handler compares this frame's Back
            // against the last frame's and reacts only to a fresh press.
            mLastBack = GamePad.GetState(PlayerIndex.One).Buttons.Back;
            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.CornflowerBlue);

            spriteBatch.Begin();

            switch (mCurrentScreen)
            {
                case ScreenState.Title:
                    DrawTitle();
                    break;

                case ScreenState.Level1:
                    DrawLevel1();
                    break;

                case ScreenState.Level2:
                    DrawLevel1();
                    break;

                case ScreenState.Level3:
                    DrawLevel1();
                    break;

                case ScreenState.Paused:
                    // The level scene is drawn first and the pause image after it, because
                    // SpriteBatch's default mode draws in call order.
                    DrawLevel1();
                    DrawPaused();
                    break;

                case ScreenState.End:
                    DrawEnd();
                    break;

            }

            spriteBatch.End();

            base.Draw(gameTime);
        }
        //Update TouchEvents
        private void UpdatePlayer(GameTime gameTime)
        {
            // Drains every queued gesture each frame and adds each drag delta to the paddle
            // position.
            while (TouchPanel.IsGestureAvailable)
            {
                GestureSample gesture = TouchPanel.ReadGesture();
                if (gesture.GestureType == GestureType.FreeDrag)
                {
                    mPlayerPos = mPlayerPos + gesture.Delta;
                }
            }
            // X gets 480 added before clamping to 0..Viewport.Height + 280. With a 480-high
            // viewport the top is 760, so a paddle at 760 gives 1240 and is held at 760. Y moves
            // between 20 and Viewport.Width - 380, which is 420 for an 800-wide viewport.
            mPlayerPos.X = MathHelper.Clamp(mPlayerPos.X + 480, 0, GraphicsDevice.Viewport.Height + 280);
            mPlayerPos.Y = MathHelper.Clamp(mPlayerPos.Y, 20, GraphicsDevice.Viewport.Width - 380);

           
        }


        //Title Screen In control
        private void UpdateTitle()
        {
            // Back quits only on a fresh press; the touch check below still runs in the same
            // frame.
            if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed && mLastBack == ButtonState.Released)
                Exit();

            {
                TouchCollection touches = TouchPanel.GetState();
                foreach (TouchLocation tl in touches)
                {
                    // Only a touch's first frame (Pressed) inside 200 < X < 500, 200 < Y < 460
                    // starts play, so a held finger does not retrigger.
                    if (tl.State == TouchLocationState.Pressed && tl.Position.X > 200 && tl.Position.X < 500 && tl.Position.Y > 200 && tl.Position.Y < 460)
                    {
                        mCurrentScreen = ScreenState.Level1;
                    }
                }
            }
        }

        //Level 1 In control
        private void UpdateLevel1(GameTime gameTime)
        {
            // Switching to Paused does not skip UpdateGame below, so the game still advances one
            // frame when Back is pressed.
            if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed && mLastBack == ButtonState.Released)
            {
                mCurrentScreen = ScreenState.Paused;
            }

            UpdateGame(gameTime);
        }

        //Paused Screen In Control
        private void UpdatePaused()
        {
            // Back returns to the title without calling Restart, Reset or ResetBall, so the game
            // in progress keeps its Level, Score and Lives.
            if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed && mLastBack == ButtonState.Released)
                mCurrentScreen = ScreenState.Title;
            {
                TouchCollection touches = TouchPanel.GetState();
                foreach (TouchLocation tl in touches)
                {
                    // The left button resumes whichever level screen matches Level.
                    if (tl.State == TouchLocationState.Pressed && tl.Position.X > 60 && tl.Position.X < 260 && tl.Position.Y > 360 && tl.Position.Y < 450)
                    {
                        if (Level == 1)
                        {
                            mCurrentScreen = ScreenState.Level1;
                        }

                        if (Level == 2)
                        {
                            mCurrentScreen = ScreenState.Level2;
                        }

                        if (Level == 3)
                        {
                            mCurrentScreen = ScreenState.Level3;
                        }
                    }

                    // The right button abandons the game: it returns to the title with all state
                    // rebuilt.
                    if (tl.State == TouchLocationState.Pressed && tl.Position.X > 540 && tl.Position.X < 740 && tl.Position.Y > 360 && tl.Position.Y < 450)
                    {
                        mCurrentScreen = ScreenState.Title;
                        Restart();
                        Reset();
                        ResetBall();
                    }
                }
            }
        }

        private void UpdateEnd()
        {
            if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed && mLastBack == ButtonState.Released)
            {
                Restart();
                Reset();
                ResetBall();
                mCurrentScreen = ScreenState.Title;
            }
            {
                TouchCollection touches = TouchPanel.GetState();
                foreach (TouchLocation tl in touches)
                {
                    // The left button starts a fresh game straight at Level1; the right button
                    // below returns to the title.
                    if (tl.State == TouchLocationState.Pressed && tl.Position.X > 80 && tl.Position.X < 290 && tl.Position.Y > 335 && tl.Position.Y < 435)
                    {
                        Restart();
                        Reset();
                        ResetBall();
                        mCurrentScreen = ScreenState.Level1;
                    }

                    if (tl.State == TouchLocationState.Pressed && tl.Position.X > 500 && tl.Position.X < 715 && tl.Position.Y > 335 && tl.Position.Y < 435)
                    {
                        Restart();
                        Reset();
                        ResetBall();
                        mCurrentScreen = ScreenState.Title;
                    }
                }
            }
            // Runs after the buttons every frame. For example, 160 points with 2 lives left shows
            // 320, and a game lost with 90 points shows 90, because Lives 0 gives a multiplier of
            // 1.
            Multiplier = Lives;
            if (Lives == 0)
            {
                Multiplier = 1;
            }
            
        }

        //Title Screen drawn
        private void DrawTitle()
        {
            spriteBatch.Draw(mTitle, mPosition, Color.Wheat);
        }

        //Level 1 Screen drawn, Hit and score boiler plate stuff
        private void DrawLevel1()
        {
            spriteBatch.Draw(mBackground, mPosition, Color.Wheat);
            spriteBatch.Draw(mPlayerBlock, mPlayerPos, Color.White);

            for (int i = 0; i < mEnemyList.Count; i++)
            {
                spriteBatch.Draw(mEnemyList[i], mEnemyPosList[i], Color.White);
            }

            spriteBatch.Draw(mBall, mBallPos, Color.White);

            // The start prompt stays over the field until the first start touch sets gameStart.
            if (!gameStart)
            {
                spriteBatch.Draw(mStart, mStartPos, Color.White);
            }

            spriteBatch.DrawString(font1, "Score = " + Score, fontPos, Color.White);
            spriteBatch.DrawString(font1, "Lives = " + Lives, livesPos, Color.White);

        }

        //Paused
        private void DrawPaused()
        {
            spriteBatch.Draw(mPaused, mPosition, Color.White);
        }


        //Buttons on End screen
        private void DrawEnd()
        {
            spriteBatch.Draw(mEnd, mPosition, Color.Wheat);
            spriteBatch.DrawString(font1, "Total Score = " + Score * Multiplier, livesPos, Color.White);

        }


        //Ball initialized, to start in different directions
        private void InitBall()
        {
            // Fixed at 12 per axis whatever the Level, so a level's extra pace comes only from the
            // boost in Collisions.
            speed = 12;
            // Picks one of eight directions: cases 0-3 are the four diagonals at 12 per axis, and
            // cases 4-7 are flatter at 15 across and 9 up or down.
            Random rand = new Random();
            int i = rand.Next(8);
            switch (i)
            {
                case 0:
                    ballVelocity.X = speed;
                    ballVelocity.Y = speed;
                    break;

                case 1:
                    ballVelocity.X = -speed;
                    ballVelocity.Y = speed;
                    break;

                case 2:
                    ballVelocity.X = speed;
                    ballVelocity.Y = -speed;
                    break;

                case 3:
                    ballVelocity.X = -speed;
                    ballVelocity.Y = -speed;
                    break;

                case 4:
                    ballVelocity.X = speed + 3;
                    ballVelocity.Y = speed - 3;
                    break;

                case 5:
                    ballVelocity.X = -speed - 3;
                    ballVelocity.Y = speed - 3;
                    break;

                case 6:
                    ballVelocity.X = speed + 3;
                    ballVelocity.Y = -speed + 3;
                    break;

                case 7:
                    ballVelocity.X = -speed - 3;
                    ballVelocity.Y = -speed + 3;
                    break;

            }
        }
        //Hit Detection, game end, level increase and block deletion
        private void Collisions()
        {
            // Both rectangles use positions from before this frame's move, which happens at the
            // end of the method.
            Rectangle player = new Rectangle((int)mPlayerPos.X, (int)mPlayerPos.Y, mPlayerBlock.Width, mPlayerBlock.Height);
            Rectangle ball = new Rectangle((int)mBallPos.X, (int)mBallPos.Y, mBall.Width, mBall.Height);

            // Appends this frame's block rectangles; the list is cleared only in Reset. The check
            // below reads the first mEnemyList.Count entries, which stay aligned with the blocks
            // because each hit removes the same index from all three lists.
            for (int i = 0; i < mEnemyList.Count; i++)
            {
                Rectangle blockRec = new Rectangle((int)mEnemyPosList[i].X, (int)mEnemyPosList[i].Y, mEnemyList[i].Width, mEnemyList[i].Height);
                mBlockRecList.Add(blockRec);
            }

            // Margins of 20 pixels at the top and bottom reverse Y; the right side has no wall
            // because the ball is lost there.
            if (mBallPos.Y < 20 || mBallPos.Y + mBall.Height > GraphicsDevice.Viewport.Bounds.Height - 20)
            {
                ballVelocity.Y = -ballVelocity.Y;
            }

            if (mBallPos.X < 20)
            {
                ballVelocity.X = -ballVelocity.X;
            }

            // A paddle hit only reverses X, so the ball leaves at the same angle it arrived.
            if (ball.Intersects(player))
            {
                ballVelocity.X = -ballVelocity.X;
            }

            // Past X 800 counts as a miss: one life is lost and the ball returns to (350, 20) with
            // its velocity unchanged, so play resumes without a new touch.
            if (ball.X > 800)
            {
                Lives -= 1;
                ResetBall();
            }

            for (int i = 0; i < mEnemyList.Count; i++)
            {
                // A hit reverses X and removes the block; after RemoveAt, the next block shifts
                // into index i and i++ steps past it, so that block is next tested on the
                // following frame.
                if (ball.Intersects(mBlockRecList[i]))
                {
                    ballVelocity.X = -ballVelocity.X;
                    mEnemyList.RemoveAt(i);
                    mEnemyPosList.RemoveAt(i);
                    mBlockRecList.RemoveAt(i);
                    Score += 10;
                }
            }

            if (Lives == 0)
            {
                mCurrentScreen = ScreenState.End;
            }

            // When the level is cleared, Level rises and Reset rebuilds the blocks for it. For
            // example, a ball moving (15, -9) carries on at (18, -12). Clearing level 3 makes
            // Level 4, so the screen is first set to Level2 here and then changed to End by the
            // check below.
            if (mEnemyList.Count == 0)
            {
                Level += 1;
                speed += 3;
                // InitBall runs once a game, so the ball takes the extra speed on each axis here.
                ballVelocity += new Vector2(Math.Sign(ballVelocity.X), Math.Sign(ballVelocity.Y)) * 3;
                Reset();
                mCurrentScreen = Level == 3 ? ScreenState.Level3 : ScreenState.Level2;
            }

            if (Level > 3)
            {
                mCurrentScreen = ScreenState.End;
            }

           
            // Velocity components are whole numbers, so the int cast loses nothing; before the
            // start touch the velocity is zero, so the ball stays still even though Collisions
            // runs.
            mBallPos.X += (int)ballVelocity.X;
            mBallPos.Y += (int)ballVelocity.Y;
        }

        //Level 1 Gameplay
        private void UpdateGame(GameTime gameTime)
        {
            UpdatePlayer(gameTime);
            Collisions();
            // The start check comes after Collisions, so the ball first moves on the frame after
            // the touch.
            if (!gameStart)
            {
                {
                    TouchCollection touches = TouchPanel.GetState();
                    foreach (TouchLocation tl in touches)
                    {
                        if (tl.State == TouchLocationState.Pressed && tl.Position.X > 200 && tl.Position.X < 500 && tl.Position.Y > 200 && tl.Position.Y < 460)
                        {
                            // Because gameStart stays true until Restart, later levels skip this
                            // block and keep the velocity from the level before.
                            InitBall();
                            gameStart = true;
                        }
                    }

                }
            }

            
        }

    }
}
