/*
 * Unit tests for timing, pooling, collision depth and animation. They check that TimerCustom stops
 * at its maximum and stays done until reset, and that Pool hands out inactive items with a cursor
 * that wraps. They check that GetIntersectionDepth gives the push along each axis, and that
 * AnimatedSprite keeps or restarts its frames when switching animations. The animation tests run
 * in the shared game fixture because they need the loaded sprite sheet and frame table.
 */
using CurseOfTheCrescentIsleDX.Collision;
using CurseOfTheCrescentIsleDX.Common;
using CurseOfTheCrescentIsleDX.GraphicsProcessing;
using Microsoft.Xna.Framework;
using Xunit;

public class TimerCustomTests
{
    [Fact]
    public void CountsToItsMaximumAndStaysDoneUntilReset()
    {
        var timer = new TimerCustom(100);
        timer.Update(60);
        Assert.False(timer.Done);
        // 60 of 100 ms gives 0.6. The third argument compares to 3 decimal places.
        Assert.Equal(0.6f, timer.PercentDone(), 3);
        // 60 + 60 = 120 passes the 100 ms maximum, and CurrentMilliseconds is expected to stop at
        // 100.
        timer.Update(60);
        Assert.True(timer.Done);
        Assert.Equal(100, timer.CurrentMilliseconds);
        timer.Update(16);
        Assert.True(timer.Done);
        timer.Reset();
        Assert.False(timer.Done);
        Assert.Equal(0, timer.CurrentMilliseconds);
        timer.ForceComplete();
        Assert.True(timer.Done);
        Assert.Equal(1f, timer.PercentDone());
    }

    [Fact]
    public void ATimerOfNoLengthIsAlwaysDone()
    {
        // A length of zero is done from the start and must report exactly 1, not the result of
        // dividing zero by zero.
        var timer = new TimerCustom(0);
        Assert.True(timer.Done);
        Assert.Equal(1f, timer.PercentDone());
    }
}

public class PoolTests
{
    /// <summary>
    /// A minimal Resettable whose Active flag the test sets directly, so the test controls which
    /// entries the pool sees as free.
    /// </summary>
    private class Item : Resettable
    {
        public bool Active;
        public void SoftReset() { }
        public bool isActive() { return Active; }
    }

    [Fact]
    public void AFreeEntryBeforeTheCursorIsFoundAfterTheSearchWraps()
    {
        var pool = new Pool<Item>(3);
        var items = new[] { new Item(), new Item(), new Item() };
        foreach (Item item in items)
            pool.Add(item);
        Assert.Same(items[0], pool.getAvailableObject());   // the cursor moves on to entry 1
        items[1].Active = items[2].Active = true;
        // Entries 1 and 2 are busy, so the search starting at entry 1 runs past the end and wraps
        // to entry 0. Entry 0 is still free because handing it out did not mark it active.
        Assert.Same(items[0], pool.getAvailableObject());
        items[0].Active = true;
        // With all three entries busy, the pool returns null.
        Assert.Null(pool.getAvailableObject());
    }
}

public class RectangleExtensionsTests
{
    [Theory]
    [InlineData(-8, 0, -2, -10)]   // a overlaps b's left side: pushed left
    [InlineData(8, 0, 2, -10)]     // b's right side: pushed right
    [InlineData(0, -8, -10, -2)]   // b's top: pushed up
    [InlineData(0, 8, -10, 2)]     // b's bottom: pushed down
    public void GivesTheDepthThatMovesAOutOfB(int x, int y, float depthX, float depthY)
    {
        // A is a 10x10 box at (x, y) and B a 10x10 box at the origin. For x = -8 they overlap by 2
        // on X, so the expected X depth is -2. With y = 0 they share their full height, and Y is
        // expected to be -10.
        Vector2 depth = RectangleExtensions.GetIntersectionDepth(new Rectangle(x, y, 10, 10), new Rectangle(0, 0, 10, 10));
        Assert.Equal(new Vector2(depthX, depthY), depth);
        // The test passes if moving along either axis alone separates the boxes. For x = -8,
        // moving by -2 leaves a at -10..0 against b at 0..10. The edges only touch there, which
        // Intersects does not count.
        Assert.False(new Rectangle(x + (int)depth.X, y, 10, 10).Intersects(new Rectangle(0, 0, 10, 10)) &&
                     new Rectangle(x, y + (int)depth.Y, 10, 10).Intersects(new Rectangle(0, 0, 10, 10)));
    }

    [Fact]
    public void IsZeroWhenTheyOnlyTouch()
    {
        // The edges meet at x = 10 without overlapping, so the depth must be zero on both axes.
        Assert.Equal(Vector2.Zero, RectangleExtensions.GetIntersectionDepth(new Rectangle(10, 0, 10, 10), new Rectangle(0, 0, 10, 10)));
    }
}

[Collection("Game")]
public class AnimatedSpriteTests
{
    private readonly GameFixture game;

    public AnimatedSpriteTests(GameFixture game)
    {
        this.game = game;
    }

    [Fact]
    public void SwitchingToTheCurrentAnimationDoesNotRestartIt()
    {
        game.Run(() =>
        {
            var sprite = new AnimatedSprite(Vector2.Zero, game.Screens.SpriteSheet, Animation.getAnimation("boss2MoveLeft"));
            Assert.Equal(Global.frameDictionary[FrameType.Boss2State2_1].TextureLocation, sprite.SourceRectangle);
            sprite.CurrentAnimation.Start();
            // One 160 ms update is expected to move exactly one frame forward, to frame 1.
            sprite.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(160)));
            Assert.Equal(1, sprite.CurrentAnimation.CurrentFrameIndex);

            // Switching to the animation already playing keeps frame 1 and its rectangle.
            // Switching to a different one starts it at frame 0.
            sprite.SwitchAnimation("boss2MoveLeft");
            Assert.Equal(1, sprite.CurrentAnimation.CurrentFrameIndex);
            Assert.Equal(Global.frameDictionary[FrameType.Boss2State2_2].TextureLocation, sprite.SourceRectangle);

            sprite.SwitchAnimation("boss2Dies");
            Assert.Equal(0, sprite.CurrentAnimation.CurrentFrameIndex);
            Assert.Equal(Global.frameDictionary[FrameType.Boss2State4_1].TextureLocation, sprite.SourceRectangle);
        });
    }

    [Fact]
    public void AnAnimationThatNeitherLoopsNorHoldsStopsAtItsFirstFrameAfterItsLast()
    {
        game.Run(() =>
        {
            var sprite = new AnimatedSprite(Vector2.Zero, game.Screens.SpriteSheet, Animation.getAnimation("boss2MoveLeft"));
            sprite.CurrentAnimation.Looped = false;
            sprite.CurrentAnimation.Start();
            // FrameCount + 1 updates of 160 ms each step past the last frame once. An animation
            // that neither loops nor holds is expected to end on frame 0, showing its first
            // frame's rectangle.
            for (int i = 0; i <= sprite.CurrentAnimation.FrameCount; i++)
                sprite.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(160)));
            Assert.Equal(0, sprite.CurrentAnimation.CurrentFrameIndex);
            Assert.Equal(Global.frameDictionary[FrameType.Boss2State2_1].TextureLocation, sprite.SourceRectangle);
        });
    }
}
