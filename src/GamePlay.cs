/*
 * Runs one breakout-style play scene. LoadContent loads the sprites, a 5-by-6 grid of blocks and
 * the XACT audio, lays everything out through ResetGame and starts paused. Each Update first reads
 * the P key to toggle the pause. While running, it moves the ball, tests it against the blocks,
 * moves the bar from keyboard or mouse and advances any cannon ball, all sharing the score and the
 * viewport rectangle. Reaching 25 points in a level unlocks firing, and 30 points (every block)
 * wins the level, while letting the ball past the bar ends it. Draw paints the current state, a
 * score line and, when paused, a centred message.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace WindowsGame1.Scene
{
    public class GamePlay : GameScene
    {
        /// <summary>
        /// Score within the current level at which firing unlocks; Draw also shows "Fire Mode" from
        /// this score on.
        /// </summary>
        const int firemode = 25;
        /// <summary>
        /// FireCannonBall only creates a new cannon ball while the list is shorter than this, so
        /// with 1 there is never more than one, and it is reused.
        /// </summary>
        const int maxCannonBalls = 1; //火球產生
        const int blocksColumns = 6; //木塊數,方塊
        const int blocksRows = 5; //木塊數
        SpriteBatch spriteBatch;
        SpriteFont font;
        Rectangle viewportRect;
        AudioEngine audioEngine;
        WaveBank waveBank;
        SoundBank soundBank;
        MouseState prevMouseState;
        KeyboardState prevKeyboardState;
        
        string strMsg;
        /// <summary>
        /// Points earned in the current level, one per destroyed block; reset to 0 by EndPause
        /// after a win or a loss.
        /// </summary>
        int score = 0;  //分
        /// <summary>
        /// Points banked from finished levels; Draw shows totalscore + score, so the running total
        /// never drops when score resets.
        /// </summary>
        int totalscore = 0;  //分数
        /// <summary>
        /// Multiplies only the ball's velocity in UpdateBall; each won level adds 0.25, so level 3
        /// moves the ball at 1.5 times the base velocity.
        /// </summary>
        float ballspeed = 1; //球速加快
        int level = 1; //關卡
        bool paused = false;
        /// <summary>
        /// P key state from the previous frame, so one press toggles the pause once rather than
        /// every frame it is held.
        /// </summary>
        bool pauseKeyDown = false;
       

        GameObject stars;
        GameObject ball;
        GameObject bar;
        GameObject[,] blocks;
        List<GameObject> cannonBalls;

        public GamePlay(Game game)
            : base(game, "GamePlay")
        {
        }

        /// <summary>
        /// Allows the game component to perform any initialization it needs to before starting
        /// to run.  This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            viewportRect = new Rectangle(0, 0, GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height);
            // Seeding the previous mouse state here keeps UpdateBar from treating the first frame
            // as a mouse move and snapping the bar to the cursor.
            prevMouseState = Mouse.GetState();

            font = Game.Content.Load<SpriteFont>(@"Fonts\SpriteFont1");
            strMsg = "Please Enter 'P' To Start.";
            stars = new GameObject(Game.Content.Load<Texture2D>(@"Images\stars"));
            ball = new GameObject(Game.Content.Load<Texture2D>(@"Images\ball"));
            bar = new GameObject(Game.Content.Load<Texture2D>(@"Images\bar"));
            // The array is indexed [row, col]; every loop over it, including the foreach loops
            // elsewhere, visits all 30 blocks.
            blocks = new GameObject[blocksRows, blocksColumns];
            for (int row = 0; row < blocksRows; row++)
                for (int col = 0; col < blocksColumns; col++)
                    blocks[row, col] = new GameObject(Game.Content.Load<Texture2D>(@"Images\block"));

            cannonBalls = new List<GameObject>();
            // ResetGame reads sprite sizes and walks cannonBalls, so it must run after the
            // textures are loaded and the list is created.
            ResetGame();
            audioEngine = new AudioEngine("Content\\new Project2.xgs");
            waveBank = new WaveBank(audioEngine, "Content\\Wave Bank.xwb");
            soundBank = new SoundBank(audioEngine, "Content\\Sound Bank.xsb");
            // The scene opens paused, so the "Please Enter 'P'" message shows until the player
            // presses P.
            BeginPause();
        }

        private void ResetGame()
        {
            // Centres the ball horizontally and stands it on top of the bar, whose top edge is one
            // bar height above the bottom of the viewport.
            ball.position = new Vector2(viewportRect.Width / 2 - ball.center.X, viewportRect.Height - ball.sprite.Height - bar.sprite.Height);
            // The sign of the horizontal launch speed is picked from the clock's millisecond, so
            // the ball starts up-left or up-right.
            ball.velocity = new Vector2(DateTime.Now.Millisecond % 2 == 0 ? -3 : 3, -3);
            bar.position = new Vector2(viewportRect.Width / 2 - bar.center.X, viewportRect.Height - bar.sprite.Height);
            bar.velocity = new Vector2(6, 0);
            for (int row = 0; row < blocksRows; row++)
                for (int col = 0; col < blocksColumns; col++)
                {
                    // Each slot is 1.2 times a block's size with a 0.4-slot left margin and one
                    // empty row on top; for a 50-pixel-wide block, column 0 starts at x = 0.4 * 60
                    // = 24 and column 1 at 84.
                    blocks[row, col].position = new Vector2((col + .4f) * (blocks[row, col].sprite.Width * 1.2f), (row + 1) * (blocks[row, col].sprite.Height * 1.2f));
                    blocks[row, col].alive = true;
                }

            // Cannon balls are parked dead at the bar's centre rather than removed, so
            // FireCannonBall can reuse them.
            foreach (GameObject cannonBall in cannonBalls)
            {
                cannonBall.alive = false;
                cannonBall.position = bar.position + bar.center;
                cannonBall.velocity = Vector2.Zero;
            }
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        public override void Update(GameTime gameTime)
        {
            KeyboardState keyboardState = Keyboard.GetState();
            // The pause toggle is read before the paused check, so P still works while everything
            // else is frozen.
            checkPauseKey(keyboardState);
            if (!paused)
            {
                UpdateBall();
                UpdateBlock();
                UpdateBar(keyboardState);
                UpdateCannonBalls();

                // Firing happens in the same frame the world was updated; a held mouse button asks
                // to fire every frame, while Space fires only on the frame it goes down.
                if (score >= firemode)
                {
                    if (Mouse.GetState().LeftButton == ButtonState.Pressed || (keyboardState.IsKeyDown(Keys.Space) && prevKeyboardState.IsKeyUp(Keys.Space)))
                    {
                        FireCannonBall();
                    }
                }
                // Score can only reach 30 once all 30 blocks are gone. This check repeats each
                // unpaused frame, and the pause stops it from firing again until EndPause resets
                // the level.
                if (score >= 30)
                {
                    strMsg = "You Won... Please Press 'P' to continue.";
                    soundBank.PlayCue("victory");
                    BeginPause();
                }
                // prevKeyboardState only advances while unpaused, which is what the Space edge
                // test above compares against.
                prevKeyboardState = keyboardState;
            }
            // The XACT engine needs its Update each frame, paused or not, for cues to keep
            // playing.
            audioEngine.Update();
            base.Update(gameTime);
        }

        private void UpdateCannonBalls()
        {
            foreach (GameObject cannonBall in cannonBalls)
            {
                if (cannonBall.alive)
                {
                    cannonBall.position += cannonBall.velocity;

                    // Only the cannon ball's top-left corner is tested, so it dies once that point
                    // leaves the screen.
                    if (!viewportRect.Contains(new Point((int)cannonBall.position.X, (int)cannonBall.position.Y)))
                        cannonBall.alive = false;
                    else
                    {
                        foreach (GameObject block in blocks)
                        {
                            if (block.alive && Collide(block, cannonBall))
                            {
                                cannonBall.alive = false;
                                block.alive = false;
                                score++;
                                soundBank.PlayCue("BreakoutBlockKill");
                                // A cannon ball destroys at most one block, the first alive one it
                                // overlaps in row-major order.
                                break;
                            }
                        }
                    }
                }
            }
        }

        private void FireCannonBall()
        {
            // Reuses the first dead cannon ball if there is one; a live one already in flight
            // makes this call do nothing, because the list cannot grow past maxCannonBalls.
            foreach (GameObject cannonBall in cannonBalls)
            {
                if (!cannonBall.alive)
                {
                    cannonBall.alive = true;
                    cannonBall.position = bar.position + bar.center;
                    cannonBall.velocity = new Vector2(0, -10);
                    return;
                }
            }

            if (cannonBalls.Count < maxCannonBalls)
            {
                GameObject newCannonBall = new GameObject(Game.Content.Load<Texture2D>(@"Images\cannonball"));
                newCannonBall.alive = true;
                newCannonBall.position = bar.position + bar.center;
                newCannonBall.velocity = new Vector2(0, -10);
                cannonBalls.Add(newCannonBall);
            }
            
        }

        private void UpdateBlock()
        {
            // The ball can break several overlapping blocks in one frame, and each hit flips a
            // velocity component again.
            foreach (GameObject block in blocks)
            {
                if (block.alive && Collide(block, ball))
                    {
                        soundBank.PlayCue("BreakoutBlockKill");
                        // Chooses the bounce axis from the distance between centres. With a ball
                        // half-width of 8 and block half-width of 30 the threshold is 38: centres
                        // 20 apart flip the vertical speed, and centres 45 apart (a side hit) flip
                        // the horizontal one.
                        if (Math.Abs(Vector2.Distance(block.position + block.center, ball.position + ball.center)) < ball.center.X + block.center.X )
                            ball.velocity.Y *= -1;
                        else
                            ball.velocity.X *= -1;
                        block.alive = false;
                        score++;
                    }
            }
        }

        private void UpdateBar(KeyboardState keyboardState)
        {
            // Arrow keys move the bar by bar.velocity.X, 6 pixels per frame.
            if (keyboardState.IsKeyDown(Keys.Left))
                bar.position.X -= bar.velocity.X;
            if (keyboardState.IsKeyDown(Keys.Right))
                bar.position.X += bar.velocity.X;
            MouseState mouseState = Mouse.GetState();
            // A changed mouse X puts the bar's left edge at the cursor and overrides that frame's
            // keyboard move; an idle mouse leaves keyboard control alone.
            if (mouseState.X != prevMouseState.X)
                bar.position.X = mouseState.X;
            prevMouseState = mouseState;
            // Clamping runs last, so neither keys nor mouse can push the bar off either side of
            // the screen.
            if (bar.position.X < 0)
                bar.position.X = 0;
            if (bar.position.X > viewportRect.Width - bar.sprite.Width)
                bar.position.X = viewportRect.Width - bar.sprite.Width;
        }

        private void UpdateBall()
        {//球
            ball.position += ball.velocity * ballspeed;
            if (ball.position.X + ball.sprite.Width > viewportRect.Width || ball.position.X < 0)
            {
                soundBank.PlayCue("PongBallHit");
                // Points the ball away from the wall it crossed; a plain flip would turn it back into the
                // wall when a bar hit has already turned it.
                ball.velocity.X = ball.position.X < 0 ? Math.Abs(ball.velocity.X) : -Math.Abs(ball.velocity.X);
            }
            if (ball.position.Y < 0)
            {
                soundBank.PlayCue("PongBallHit");
                ball.velocity.Y *= -1;
            }
            // This test fires once the ball's bottom passes the bar's top line; from then on the
            // ball is either returned by the bar or the level is lost.
            if (ball.position.Y + ball.sprite.Height> viewportRect.Height - bar.sprite.Height)
            {
                if (Collide(bar, ball))
                {
                    soundBank.PlayCue("PongBallHit");
                    //碰撞手踏板若在左，向左拍，X-，右邊拍，X+
                    ball.velocity.X += (ball.position.X+ball.center.X-
                        (bar.position.X+bar.center.X))/10; //除數越大，速度越慢
                    ball.velocity.X = ball.velocity.X > 6 ? 6 : 
                        ball.velocity.X < -6 ? -6 : ball.velocity.X;
                    ball.velocity.Y *= -1;
                }
                else
                {
                    strMsg = "Please Enter 'P' To Start.";
                    // The loss adds a GameOver scene through Game1.SceneManager and pauses this
                    // scene, leaving the ball below the bar line so EndPause can recognise the
                    // loss later.
                    Game1.SceneManager.AddScene(new GameOver(Game));
                    soundBank.PlayCue("lose");
                    BeginPause();
                }
            }
        }

        private bool Collide(GameObject objA, GameObject objB)
        {//碰撞
            // Axis-aligned overlap of the two sprites' bounding boxes, with positions truncated to
            // whole pixels.
            Rectangle rectA = new Rectangle((int)objA.position.X, (int)objA.position.Y, objA.sprite.Width, objA.sprite.Height);
            Rectangle rectB = new Rectangle((int)objB.position.X, (int)objB.position.Y, objB.sprite.Width, objB.sprite.Height);
            return rectA.Intersects(rectB);
        }
        private void BeginPause()
        {
            paused = true;
        }
        private void EndPause()
        {//球碰到下方板子(未碰到),或摧毀所有木箱.
            // Resuming after a win or a loss is recognised from the state left behind: score at
            // 30, or the ball below the bar line and clear of it. Only then is the level reset.
            if (score >=30 ||
                (ball.position.Y + ball.sprite.Height >
                viewportRect.Height - bar.sprite.Height && !Collide(bar, ball)))
            {
                if (score>=30)
                {
                    // A win banks the level's 30 points, speeds the ball up and advances the level
                    // before score is cleared.
                    totalscore += 30;
                    ballspeed += 0.25f;
                    level++;
                }
                score = 0;
                ResetGame();
                BeginPause();
            }
            // Runs after the reset branch too, so resuming from a win or a loss goes straight into
            // the fresh layout unpaused.
            paused = false;
        }
        private void checkPauseKey(KeyboardState keyboardState)
        {//按下暫停鍵,進入或關閉
            bool pauseKeyDownThisFrame = keyboardState.IsKeyDown(Keys.P);
            if (pauseKeyDown == false && pauseKeyDownThisFrame == true)
            {
                if (paused == false)
                {
                    strMsg = "PAUSED... Please Enter 'P' To Continue.";
                    BeginPause();
                }
                else
                    EndPause();
            }
            pauseKeyDown = pauseKeyDownThisFrame;
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        public override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.CornflowerBlue);

            spriteBatch.Begin();
            // The star texture is stretched over the whole viewport as a background, drawn first
            // so everything else lands on top.
            spriteBatch.Draw(stars.sprite, viewportRect, Color.White);
            spriteBatch.Draw(ball.sprite, ball.position, Color.White);
            foreach (GameObject cannonBall in cannonBalls)
            {
                if (cannonBall.alive)
                {
                    spriteBatch.Draw(cannonBall.sprite, cannonBall.position, Color.White);
                }
            }
            spriteBatch.Draw(bar.sprite, bar.position, Color.White);
            foreach (GameObject block in blocks)
            {
                if (block.alive)
                {
                    spriteBatch.Draw(block.sprite, block.position, Color.White);
                }
            }
            if (score >= firemode)
            {
                spriteBatch.DrawString(font, "Fire Mode", new Vector2(viewportRect.Width - 100, 5), Color.Red);
            }
            spriteBatch.DrawString(font, "Level : " + level + "   Score : "+(totalscore+score),
                new Vector2(10, 5), Color.Red);
            if (paused)
            {//暫停時螢幕中央才有字
                // The origin is half the measured text size, so the message is centred on the
                // screen's middle whatever its length.
                spriteBatch.DrawString(font, strMsg, new Vector2(viewportRect.Center.X, viewportRect.Center.Y), Color.Yellow, 0, font.MeasureString(strMsg) / 2, 1, SpriteEffects.None, 0);
            }
            spriteBatch.End();
            base.Draw(gameTime);
        }
    }
}
