using CurseOfTheCrescentIsleDX.Collision;
using CurseOfTheCrescentIsleDX.Common;
using CurseOfTheCrescentIsleDX.Gameplay;
using CurseOfTheCrescentIsleDX.LevelProcessing;
using CurseOfTheCrescentIsleDX.ScreenManagerGroup;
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
        Level level = game.Start(LevelNameEnum.BossRoom1, GameModeType.BossRushMode);
        Player player = level.Player;
        Boss1 boss = game.Run(() => level.Events.OfType<Boss1>().Single());
        Event drill = game.Run(() => level.Events.Single(e => e.Type == EntityType.DRILL));
        game.Run(() => { player.standOnEnemy = drill; player.pickupEnemy(); });

        // Each eye hit lifts the boss 64 px, so its teeth and eye come back four rows higher, over
        // the next ledge up: the floor (row 23) and the ledges at rows 19, 15 and 11. Thrown from
        // five tiles out, a drill has come down to the ledge's top row when it reaches its target.
        for (int round = 0; round < 3; round++)
        {
            int life = 3 - round;
            HitFrom(player, 9, 23 - 4 * round, Facing.left, () => boss.teeth.Any(tooth => !level.Events.Contains(tooth)));
            Stand(player, 40, 23);   // by the door, away from the falling stalactites
            Assert.True(game.FramesUntil(() => boss.eye.CurrentAnimation.Name == "Boss1Eye6", 2000));
            HitFrom(player, 9, 19 - 4 * round, Facing.left, () => boss.Life == life - 1);
        }

        // The boss lets go of its eye when it is dead; the achievement is stored on the next frames.
        string output = GameFixture.ConsoleDuring(() =>
        {
            Assert.True(game.FramesUntil(() => boss.eye == null, 2000));
            game.Frames(3);
        });

        Assert.Contains("Stored achievement ACH_BOSS1", output);
        EnterTheDoor(level, player, 42, 23, LevelNameEnum.BossRushLevel2Part6);
        Assert.True(game.FramesUntil(() => level.Name == LevelNameEnum.BossRushLevel2Part6, 300));
    }

    [Fact]
    public void EachRockPhaseOfBoss1WarnsWithPebblesBeforeTheStalactitesFall()
    {
        Level level = game.Start(LevelNameEnum.BossRoom1, GameModeType.BossRushMode);
        Boss1 boss = game.Run(() => level.Events.OfType<Boss1>().Single());
        Stand(level.Player, 40, 23);
        for (int phase = 0; phase < 2; phase++)
        {
            game.Run(() =>
            {
                level.removeAllInstancesOf(EntityType.PEBBLE);
                level.removeAllInstancesOf(EntityType.STALACTITE);
                GameFixture.SetField(boss, "bossState", Boss1.State.Dropping_Rocks);
            });
            Assert.True(game.FramesUntil(() => level.getFirstInstanceOf(EntityType.PEBBLE) != null || level.getFirstInstanceOf(EntityType.STALACTITE) != null, 300));
            Assert.Null(game.Run(() => level.getFirstInstanceOf(EntityType.STALACTITE)));
            // The phase's time runs out, and the eye is shown.
            game.Run(() => GameFixture.Field<TimerCustom>(boss, "droppingRocksTimer").ForceComplete());
            Assert.True(game.FramesUntil(() => GameFixture.Field<Boss1.State>(boss, "bossState") == Boss1.State.Presenting_Eye, 2));
        }
    }

    [Fact]
    public void Boss2FallsToIceInItsThreeShapesAndItsDoorOpens()
    {
        Level level = game.Start(LevelNameEnum.BossRushLevel2Part6, GameModeType.BossRushMode);
        Player player = level.Player;
        Boss2Part1 boss = game.Run(() => level.boss2);
        Event iceDude = game.Run(() => level.Events.First(e => e.Type == EntityType.ICE_DUDE));
        Assert.Equal(Boss2Part1.State.Waiting, boss.BossState);

        // Holding the ice dude starts the fight. The ice eye and then the serpent hover at rows 86
        // to 89, in reach of a throw from the ledge (row 92) that runs between their spots.
        game.Run(() => { player.standOnEnemy = iceDude; player.pickupEnemy(); });
        game.Frames(2);
        Assert.Equal(Boss2Part1.State.Attacking, boss.BossState);
        HitFrom(player, 58, 92, Facing.right, Moved(boss));
        HitFrom(player, 42, 92, Facing.left, Moved(boss));
        HitFrom(player, 58, 92, Facing.right, Moved(boss));
        Assert.Equal(Boss2Part1.State.Attacking2, boss.BossState);
        HitFrom(player, 58, 92, Facing.right, Moved(boss));
        Assert.Equal(Boss2Part1.State.Attacking3, boss.BossState);

        // On the floor the serpent hides behind four pillars that leave one by one toward the
        // player. The player waits in the room above, on the side with room, until they have all
        // gone far that way, and then throws from that side; each freeze sends the serpent across.
        string output = "";
        for (int round = 0; round < 3; round++)
        {
            int side = game.Run(() => boss.Position.X < 51 * 16 ? 1 : -1);
            game.Run(() => { player.Position = new Vector2(boss.Position.X + side * 150, 2 * 16); player.DesiredPosition = player.Position; });
            Assert.True(game.FramesUntil(() => boss.bossShotList.All(pillar => (pillar.Position.X - boss.Position.X) * side > 200), 3000));
            int column = game.Run(() => (int)boss.Position.X / 16 + (side > 0 ? 4 : -3));
            output = GameFixture.ConsoleDuring(() =>
            {
                HitFrom(player, column, 96, side > 0 ? Facing.left : Facing.right, Moved(boss));
                if (round == 2)
                    Assert.True(game.FramesUntil(() => boss.BossState == Boss2Part1.State.Dead, 2000));
                game.Frames(3);
            });
        }

        Assert.Contains("Stored achievement ACH_BOSS2", output);
        EnterTheDoor(level, player, 72, 96, LevelNameEnum.BossRushLevel3Part7);
        // The next stage is boss 3's; the test leaves before the warp lands there.
        game.Run(() =>
        {
            foreach (GameScreen screen in game.Screens.GetScreens())
                game.Screens.RemoveScreen(screen);
        });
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
        game.Frames(3);
    }

    /// <summary>
    /// Throws what the player carries from the given place, and plays on until the hit shows or
    /// the thrown thing is back in the player's hands; after a miss the player picks it up and
    /// throws again, as a player would.
    /// </summary>
    private void HitFrom(Player player, int column, int row, Facing facing, Func<bool> hit)
    {
        EntityType thrown = game.Run(() => player.carryingEnemy.Type);
        for (int tries = 0; tries < 3 && !game.Run(hit); tries++)
        {
            game.Run(() =>
            {
                if (player.carryingEnemy == null)
                {
                    player.standOnEnemy = player.Level.Events.First(e => e.Type == thrown);
                    player.pickupEnemy();
                }
            });
            Stand(player, column, row);
            game.Run(() =>
            {
                player.Facing = facing;
                player.ThrowEnemy();
            });
            game.FramesUntil(() => player.carryingEnemy != null, 300);
        }
        Assert.True(game.Run(hit));
    }

    /// <summary>
    /// Whether boss 2 has changed shape or jumped to another spot since this was asked: what
    /// freezing it does.
    /// </summary>
    private Func<bool> Moved(Boss2Part1 boss)
    {
        Boss2Part1.State state = game.Run(() => boss.BossState);
        float x = game.Run(() => boss.Position.X);
        return () => boss.BossState != state || Math.Abs(boss.Position.X - x) > 100;
    }

    /// <summary>
    /// The blue door that the boss's death opened, at the given column on the floor, takes the
    /// player on.
    /// </summary>
    private void EnterTheDoor(Level level, Player player, int column, int floor, LevelNameEnum next)
    {
        Entity door = game.Run(() => level.getTile(column, floor - 1));
        Assert.Equal(EntityType.BLUE_DOOR_LL, door.Type);
        Assert.True(door.Visible);
        Assert.False(level.hideDoor);
        Stand(player, column, floor);
        game.Run(() =>
        {
            Assert.Equal(next, player.WarpAvailable.LevelName);
            var input = new InputState();
            input.CurrentKeyboardStates[0] = new KeyboardState(Keys.W);
            player.HandleInput(input, PlayerIndex.One);
        });
        Assert.True(player.SwitchingStage);
    }
}
