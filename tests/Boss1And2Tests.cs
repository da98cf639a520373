using System.Reflection;
using CurseOfTheCrescentIsleDX.Common;
using CurseOfTheCrescentIsleDX.Gameplay;
using CurseOfTheCrescentIsleDX.LevelProcessing;
using CurseOfTheCrescentIsleDX.Screens;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

/// <summary>
/// The fights of bosses 1 and 2 on their shipped boss-rush maps, played with the player's own
/// pickup and throw from the first hit to the boss's death, the stored achievement and the door.
/// </summary>
[Collection("Game")]
public class Boss1And2Tests
{
    private readonly GameFixture game;

    public Boss1And2Tests(GameFixture game)
    {
        this.game = game;
    }

    [Fact]
    public void Boss1FallsToDrillsInTeethAndEyeAndItsDoorLeadsToBoss2()
    {
        Level level = Start(LevelNameEnum.BossRoom1);
        Player player = level.Player;
        Boss1 boss = game.Run(() => level.Events.OfType<Boss1>().Single());
        Event drill = game.Run(() => level.Events.Single(e => e.Type == EntityType.DRILL));
        game.Run(() => { player.standOnEnemy = drill; player.pickupEnemy(); });

        // Each eye hit lifts the boss 64 px, so its teeth and eye come back four rows higher, over
        // the next ledge up: the floor (row 23) and the ledges at rows 19, 15 and 11.
        for (int round = 0; round < 3; round++)
        {
            ThrowFrom(player, 8, 23 - 4 * round, Facing.left);
            Stand(player, 31, 23);   // out from under the stalactites while they fall
            Assert.True(WaitUntil(() => boss.eye.CurrentAnimation.Name == "Boss1Eye6", 2000));
            ThrowFrom(player, 8, 19 - 4 * round, Facing.left);
            Assert.Equal(2 - round, boss.Life);
        }

        // The boss lets go of its eye when it is dead; the achievement is stored on the next frames.
        string output = ConsoleDuring(() =>
        {
            Assert.True(WaitUntil(() => boss.eye == null, 2000));
            Frames(3);
        });

        Assert.Contains("Stored achievement ACH_BOSS1", output);
        EnterTheDoor(level, player, 36, 23, LevelNameEnum.BossRushLevel2Part6);
        Assert.True(WaitUntil(() => level.Name == LevelNameEnum.BossRushLevel2Part6, 300));
    }

    [Fact]
    public void Boss2FallsToIceInItsThreeShapesAndItsDoorOpens()
    {
        Level level = Start(LevelNameEnum.BossRushLevel2Part6);
        Player player = level.Player;
        Boss2Part1 boss = game.Run(() => level.boss2);
        Event iceDude = game.Run(() => level.Events.First(e => e.Type == EntityType.ICE_DUDE));
        Assert.Equal(Boss2Part1.State.Waiting, boss.BossState);

        // Holding the ice dude starts the fight. The ice eye and then the serpent hover at rows 86
        // to 89, in reach of a throw from the ledge (row 92) that runs between their spots.
        game.Run(() => { player.standOnEnemy = iceDude; player.pickupEnemy(); });
        Frames(2);
        Assert.Equal(Boss2Part1.State.Attacking, boss.BossState);
        ThrowFrom(player, 58, 92, Facing.right);
        ThrowFrom(player, 42, 92, Facing.left);
        ThrowFrom(player, 58, 92, Facing.right);
        Assert.Equal(Boss2Part1.State.Attacking2, boss.BossState);
        ThrowFrom(player, 58, 92, Facing.right);
        Assert.Equal(Boss2Part1.State.Attacking3, boss.BossState);

        // On the floor the serpent hides behind four pillars that leave one by one toward the
        // player. The player waits in the room above, on the side with room, until they have all
        // gone that way, and then throws from that side; each freeze sends the serpent across.
        string output = "";
        for (int round = 0; round < 3; round++)
        {
            int side = game.Run(() => boss.Position.X < 51 * 16 ? 1 : -1);
            game.Run(() => { player.Position = new Vector2(boss.Position.X + side * 150, 2 * 16); player.DesiredPosition = player.Position; });
            Assert.True(WaitUntil(() => boss.bossShotList.All(pillar => (pillar.Position.X - boss.Position.X) * side > 96), 3000));
            float from = game.Run(() => boss.Position.X);
            output = ConsoleDuring(() =>
            {
                ThrowFrom(player, (int)from / 16 + (side > 0 ? 4 : -3), 96, side > 0 ? Facing.left : Facing.right);
                if (round == 2)
                    Assert.True(WaitUntil(() => boss.BossState == Boss2Part1.State.Dead, 2000));
                Frames(3);
            });
            if (round < 2)
                Assert.True(Math.Abs(game.Run(() => boss.Position.X) - from) > 300);
        }

        Assert.Contains("Stored achievement ACH_BOSS2", output);
        EnterTheDoor(level, player, 72, 96, LevelNameEnum.BossRushLevel3Part7);
    }

    private Level Start(LevelNameEnum stage)
    {
        GameplayScreen screen = game.Show(() => new GameplayScreen(1, PlayerSelection.King, stage, GameModeType.BossRushMode, 0));
        Frames(2);
        return game.Run(() => (Level)typeof(GameplayScreen).GetField("level", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(screen));
    }

    /// <summary>
    /// Puts the player on the surface of the given row, with its hitbox in the given column.
    /// </summary>
    private void Stand(Player player, int column, int row)
    {
        game.Run(() =>
        {
            player.Position = new Vector2(column * 16 - 8, row * 16 - 32 - (player.carryingEnemy != null ? 16 : 0));
            player.DesiredPosition = player.Position;
            player.Velocity = Vector2.Zero;
        });
        Frames(3);
    }

    /// <summary>
    /// Throws what the player carries and plays on until it has come back into the player's hands.
    /// </summary>
    private void ThrowFrom(Player player, int column, int row, Facing facing)
    {
        Stand(player, column, row);
        game.Run(() =>
        {
            player.Facing = facing;
            player.ThrowEnemy();
        });
        Assert.True(WaitUntil(() => player.carryingEnemy != null, 300));
    }

    /// <summary>
    /// Plays frames as the game loop does, which also lets MonoGame take back the voices of the
    /// sounds that have ended (FrameworkDispatcher.Update; GameFixture.Frames leaves it out, and
    /// a fight makes far more sounds than the 256 voices there are).
    /// </summary>
    private void Frames(int count)
    {
        game.Frames(count);
        game.Run(() => FrameworkDispatcher.Update());
    }

    private bool WaitUntil(Func<bool> done, int frames)
    {
        for (int i = 0; i < frames; i += 5)
        {
            if (game.Run(done))
                return true;
            Frames(5);
        }
        return game.Run(done);
    }

    /// <summary>
    /// The blue door that the boss's death opened, at the given column on the floor, takes the
    /// player on.
    /// </summary>
    private void EnterTheDoor(Level level, Player player, int column, int floor, LevelNameEnum next)
    {
        Assert.False(level.hideDoor);
        Stand(player, column, floor);
        game.Run(() =>
        {
            Assert.Equal(next, player.WarpAvailable.LevelName);
            var input = new CurseOfTheCrescentIsleDX.ScreenManagerGroup.InputState();
            input.CurrentKeyboardStates[0] = new KeyboardState(Keys.W);
            player.HandleInput(input, PlayerIndex.One);
        });
        Assert.True(player.SwitchingStage);
    }

    private static string ConsoleDuring(Action action)
    {
        TextWriter console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(console);
        }
        return output.ToString();
    }
}
