/*
 * Plays the GamePlay scene of the fixture's one Game1 frame by frame on the game's thread,
 * reaching its private fields by reflection and faking keys through MonoGame's private key list.
 * Each test after the first calls Playing for a fresh level-1 round, while the first sees the
 * start screen untouched. Helpers place the ball by hand and run single frames, so each assertion
 * checks one frame's movement, bounce or score, with GamePlay assumed to be the first scene held.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using WindowsGame1.Scene;
using Xunit;

namespace WindowsGame1.Tests
{
    /// <summary>
    /// What a player does, then the rules beneath it, all through the GamePlay scene that Game1 starts.
    /// </summary>
    [Collection("game")]
    [TestCaseOrderer("WindowsGame1.Tests.InDeclarationOrder", "WindowsGame1.Tests")]
    public class GamePlayTests
    {
        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
        readonly GameFixture fixture;

        public GamePlayTests(GameFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// Returns the manager's own list, not a copy, so it shows scenes that frames add or
        /// remove.
        /// </summary>
        static List<GameScene> Scenes()
        {
            return (List<GameScene>)typeof(SceneManager).GetField("scenes", Private).GetValue(Game1.SceneManager);
        }

        /// <summary>
        /// Reads from the scene at index 0. A class-typed field such as ball comes back as the
        /// game's own object, so changing it changes play.
        /// </summary>
        static T Get<T>(string name)
        {
            return (T)typeof(GamePlay).GetField(name, Private).GetValue(Scenes()[0]);
        }

        /// <summary>
        /// Writes the field directly; nothing else in the scene is updated along with it.
        /// </summary>
        static void Set(string name, object value)
        {
            typeof(GamePlay).GetField(name, Private).SetValue(Scenes()[0], value);
        }

        static List<Keys> PressedKeys()
        {
            // Returns Keyboard's private static _keys list; Hold adds to and removes from it so
            // the frames it runs read the key as down.
            return (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        void Frames(int count = 1)
        {
            for (int i = 0; i < count; i++)
                fixture.game.RunOneFrame();
        }

        void Hold(Keys key, int frames = 1)
        {
            // The key is down for exactly the given number of frames and is up again before Hold
            // returns.
            PressedKeys().Add(key);
            Frames(frames);
            PressedKeys().Remove(key);
        }

        void Press(Keys key)
        {
            Hold(key);
            // A key-up frame after the press, so that the next Press reads as a new press instead
            // of the same key still held.
            Frames();
        }

        // A new round of level 1 in play, set up by the game's own reset.
        void Playing()
        {
            // Score, total, level and speed are set before ResetGame so the reset builds a level-1
            // round whatever an earlier test left.
            Set("score", 0);
            Set("totalscore", 0);
            Set("level", 1);
            Set("ballspeed", 1f);
            typeof(GamePlay).GetMethod("ResetGame", Private).Invoke(Scenes()[0], null);
            Set("paused", false);
        }

        // Puts the ball just under the block, moving up, and runs the frame in which it hits.
        void HitFromBelow(GameObject block)
        {
            GameObject ball = Get<GameObject>("ball");
            // Centres the ball under the block 1 px below its bottom edge, so at 3 px a frame
            // upward it reaches the block within the one frame.
            ball.position = block.position + new Vector2(block.center.X - ball.center.X, block.sprite.Height + 1);
            ball.velocity = new Vector2(0, -3);
            Frames();
        }

        // Drops the ball onto the bar, offset px right of its centre, and returns the ball's velocity after the bounce.
        Vector2 LandOnBar(float offset, float velocityX)
        {
            GameObject ball = Get<GameObject>("ball"), bar = Get<GameObject>("bar");
            // With offset 0 the centres line up; starting 1 px above the bar and falling 3 px puts
            // the ball 2 px into the bar that frame.
            ball.position = new Vector2(bar.position.X + bar.center.X - ball.center.X + offset, bar.position.Y - ball.sprite.Height - 1);
            ball.velocity = new Vector2(velocityX, 3);
            Frames();
            return ball.velocity;
        }

        [Fact]
        public void StartShowsTheWholeFieldPausedOnTheStartMessage()
        {
            fixture.Run(() =>
            {
                GameObject ball = Get<GameObject>("ball"), bar = Get<GameObject>("bar");
                GameObject[,] blocks = Get<GameObject[,]>("blocks");
                Vector2 start = ball.position;
                // Three frames with no key down leave the ball at its start, since the round opens
                // paused.
                Frames(3);
                Assert.Equal(new Rectangle(0, 0, 400, 480), Get<Rectangle>("viewportRect"));
                Assert.True(Get<bool>("paused"));
                Assert.Equal("Please Enter 'P' To Start.", Get<string>("strMsg"));
                Assert.Equal(start, ball.position);
                Assert.Equal(480, bar.position.Y + bar.sprite.Height);
                Assert.Equal(bar.position.Y, ball.position.Y + ball.sprite.Height);
                Assert.Equal(30, blocks.Cast<GameObject>().Count(block => block.alive && block.position.X + block.sprite.Width < 400));
                Assert.Equal((1, 0, 0), (Get<int>("level"), Get<int>("score"), Get<int>("totalscore")));
            });
        }

        [Fact]
        public void PStartsPausesAndResumesWhereTheBallStood()
        {
            fixture.Run(() =>
            {
                Playing();
                Set("paused", true);
                GameObject ball = Get<GameObject>("ball");
                Press(Keys.P);
                Assert.False(Get<bool>("paused"));
                // Held over two frames, P still toggles once.
                Hold(Keys.P, 2);
                Frames();
                Assert.True(Get<bool>("paused"));
                Assert.Equal("PAUSED... Please Enter 'P' To Continue.", Get<string>("strMsg"));
                Vector2 stood = ball.position;
                Frames(3);
                Assert.Equal(stood, ball.position);
                Press(Keys.P);
                Assert.False(Get<bool>("paused"));
                // Press runs two frames and the ball moved twice, so the frame that reads P and
                // unpauses also moves it.
                Assert.Equal(stood + 2 * ball.velocity, ball.position);
            });
        }

        [Fact]
        public void BarMovesWithTheArrowKeysAndJumpsToTheMouse()
        {
            fixture.Run(() =>
            {
                Playing();
                GameObject bar = Get<GameObject>("bar");
                float x = bar.position.X;
                Hold(Keys.Right);
                Assert.Equal(x + 6, bar.position.X);
                // One Right frame moves 6 px; two Left frames then move 12 px, ending 6 px left of
                // the start.
                Hold(Keys.Left, 2);
                Assert.Equal(x - 6, bar.position.X);
                Mouse.SetPosition(100, 240);
                Frames();
                Assert.Equal(100, bar.position.X);
            });
        }

        [Fact]
        public void BallBouncesOffTheWallTheTopAndTheBarWhichSteersIt()
        {
            fixture.Run(() =>
            {
                Playing();
                GameObject ball = Get<GameObject>("ball");
                ball.position = new Vector2(1, 200);
                ball.velocity = new Vector2(-3, -3);
                // From x 1 at -3 the ball crosses the left wall this frame and its x speed flips
                // to 3.
                Frames();
                Assert.Equal(new Vector2(3, -3), ball.velocity);
                ball.position = new Vector2(200, 1);
                Frames();
                Assert.Equal(new Vector2(3, 3), ball.velocity);
                // With no incoming x speed, landing 20 px right of centre sends the ball up with x
                // speed 2.
                Assert.Equal(new Vector2(2, -3), LandOnBar(20, 0));
            });
        }

        [Fact]
        public void BallBreaksABlockScoresAndTurns()
        {
            fixture.Run(() =>
            {
                Playing();
                GameObject block = Get<GameObject[,]>("blocks")[4, 2];
                HitFromBelow(block);
                Assert.False(block.alive);
                Assert.Equal(1, Get<int>("score"));
                Assert.Equal(3, Get<GameObject>("ball").velocity.Y);
            });
        }

        [Fact]
        public void FireModeShootsACannonBallThatBreaksTheFirstBlockAbove()
        {
            fixture.Run(() =>
            {
                Playing();
                Set("score", 25);
                Press(Keys.Space);
                GameObject cannonBall = Assert.Single(Get<List<GameObject>>("cannonBalls"));
                Assert.True(cannonBall.alive);
                Assert.Equal(new Vector2(0, -10), cannonBall.velocity);
                // 40 frames at 10 px a frame give the shot 400 px of travel, enough to reach the
                // blocks.
                Frames(40);
                GameObject[,] blocks = Get<GameObject[,]>("blocks");
                // The bar's centre, x 200, lies under column 3's left edge.
                Assert.False(blocks[4, 3].alive);
                // Only one block goes, so the shot stops at the first block in its path.
                Assert.Equal(29, blocks.Cast<GameObject>().Count(block => block.alive));
                Assert.Equal(26, Get<int>("score"));
                Assert.False(cannonBall.alive);
            });
        }

        [Fact]
        public void ClearingTheLastBlockWinsAndPStartsTheNextLevel()
        {
            fixture.Run(() =>
            {
                Playing();
                GameObject[,] blocks = Get<GameObject[,]>("blocks");
                // Every block but one is cleared and score set to 29, so breaking the last makes
                // 30, the size of a full field.
                foreach (GameObject block in blocks)
                    block.alive = false;
                blocks[4, 2].alive = true;
                Set("score", 29);
                HitFromBelow(blocks[4, 2]);
                Assert.True(Get<bool>("paused"));
                Assert.Equal("You Won... Please Press 'P' to continue.", Get<string>("strMsg"));
                Press(Keys.P);
                Assert.False(Get<bool>("paused"));
                // Level 2 banks the 30 in totalscore, zeroes score, raises ballspeed by a quarter
                // from 1 and brings every block back.
                Assert.Equal((2, 30, 0, 1.25f), (Get<int>("level"), Get<int>("totalscore"), Get<int>("score"), Get<float>("ballspeed")));
                Assert.All(blocks.Cast<GameObject>(), block => Assert.True(block.alive));
            });
        }

        [Fact]
        public void MissingTheBallShowsGameOverAndPRestartsTheRound()
        {
            fixture.Run(() =>
            {
                Playing();
                Set("level", 2);
                Set("totalscore", 30);
                // A level-2 round with a banked total shows what a restart keeps: level and
                // totalscore stay, only score goes.
                Set("score", 5);
                GameObject ball = Get<GameObject>("ball"), bar = Get<GameObject>("bar");
                bar.position.X = 0;
                // With the bar moved to the left edge and the ball at x 300, 1 px past the bar's
                // top and falling, the ball is missed.
                ball.position = new Vector2(300, bar.position.Y - ball.sprite.Height + 1);
                ball.velocity = new Vector2(0, 3);
                Frames();
                Assert.True(Get<bool>("paused"));
                Assert.IsType<GameOver>(Scenes().Last());
                // The one P press both removes GameOver and restarts the round.
                Press(Keys.P);
                Assert.IsType<GamePlay>(Assert.Single(Scenes()));
                Assert.False(Get<bool>("paused"));
                Assert.Equal((2, 30, 0), (Get<int>("level"), Get<int>("totalscore"), Get<int>("score")));
                Assert.Equal(164, bar.position.X);
                // 6 px above rest fits Press's two frames at an upward speed of 3.
                Assert.Equal(bar.position.Y - ball.sprite.Height - 6, ball.position.Y);
            });
        }

        [Fact]
        public void SideWallsTurnTheBallBackInEvenWhenItIsAlreadyHeadingIn()
        {
            fixture.Run(() =>
            {
                Playing();
                GameObject ball = Get<GameObject>("ball");
                // A bar hit beside a wall can leave the ball inside the wall, already turned back in.
                ball.position = new Vector2(-5, 200);
                ball.velocity = new Vector2(3, -3);
                Frames(2);
                // -5 plus 3 twice is 1, so the x speed stayed 3: a ball inside the wall but
                // already heading in is not flipped out again.
                Assert.Equal(new Vector2(1, 194), ball.position);
                ball.position = new Vector2(389, 200);
                ball.velocity = new Vector2(-3, -3);
                Frames(2);
                Assert.Equal(new Vector2(383, 194), ball.position);
            });
        }

        [Fact]
        public void BarStopsAtBothEdges()
        {
            fixture.Run(() =>
            {
                Playing();
                GameObject bar = Get<GameObject>("bar");
                bar.position.X = 2;
                Hold(Keys.Left);
                Assert.Equal(0, bar.position.X);
                bar.position.X = 398 - bar.sprite.Width;
                Hold(Keys.Right);
                // 2 px short of the right edge, a 6 px step right is clamped so the bar's right
                // side meets x 400.
                Assert.Equal(400 - bar.sprite.Width, bar.position.X);
            });
        }

        [Fact]
        public void BarHitSidewaysSpeedIsCappedAt6EitherWay()
        {
            fixture.Run(() =>
            {
                Playing();
                // Incoming 5 with 30 px right of centre comes out at 6, and the mirror case at -6,
                // so bar steering cannot push the side speed past 6.
                Assert.Equal(6, LandOnBar(30, 5).X);
                Assert.Equal(-6, LandOnBar(-30, -5).X);
            });
        }

        [Fact]
        public void CannonFiresOnlyFrom25HitsAndOneAtATime()
        {
            fixture.Run(() =>
            {
                Playing();
                List<GameObject> cannonBalls = Get<List<GameObject>>("cannonBalls");
                Set("score", 24);
                Press(Keys.Space);
                Assert.DoesNotContain(cannonBalls, cannonBall => cannonBall.alive);
                Set("score", 25);
                Press(Keys.Space);
                GameObject first = Assert.Single(cannonBalls, cannonBall => cannonBall.alive);
                float y = first.position.Y;
                Press(Keys.Space);
                // Single on the whole list, dead shots included, so the second press while the
                // first flies added no entry.
                Assert.Single(cannonBalls);
                Assert.True(first.alive && first.position.Y < y);
            });
        }
    }
}
