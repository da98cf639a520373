/*
 * Builds small stages from rows of text, plays them through the shared game fixture and checks how
 * enemies and water behave. Play turns the rows and event tuples into a map document, stores it
 * under PQTestStage, opens a gameplay screen on it and hands back that screen's Level. Each test
 * then moves entities, taps or holds keys, runs frames and reads the level's state. Every call to
 * Play replaces the map stored by the one before.
 */
using System.Text;
using System.Xml.Linq;
using CurseOfTheCrescentIsleDX.Common;
using CurseOfTheCrescentIsleDX.Gameplay;
using CurseOfTheCrescentIsleDX.LevelProcessing;
using CurseOfTheCrescentIsleDX.ScreenManagerGroup;
using CurseOfTheCrescentIsleDX.Screens;
using Microsoft.Xna.Framework.Input;
using Xunit;

[Collection("Game")]
public class EventTests
{
    private readonly GameFixture game;

    public EventTests(GameFixture game)
    {
        this.game = game;
        // Holding no keys releases any key a previous test left down, since every class in the
        // "Game" collection drives the same game.
        game.Hold();
    }

    /// <summary>
    /// Starts a stage of the test's own: rows of '#' (wall, gid 2), '~' (water), '=' (deep water)
    /// and '.', and events as (tile x, tile y, gid); the player starts in tile (px, py).
    /// </summary>
    public static Level Play(GameFixture game, string[] rows, int px, int py, params (int x, int y, int gid)[] events)
    {
        // One tile element per character, row by row; any character other than '#', '~' or '='
        // becomes gid 0, an empty tile.
        var tiles = new StringBuilder();
        foreach (string row in rows)
            foreach (char c in row)
                tiles.Append("<tile gid=\"" + (c == '#' ? 2 : c == '~' ? 141 : c == '=' ? 142 : 0) + "\"/>");
        // Objects take pixel coordinates with y at the lower edge of their tile, so a start in
        // tile (3, 6) becomes x 48 and y 112.
        var objects = new StringBuilder("<object x=\"" + px * 16 + "\" y=\"" + (py + 1) * 16 + "\"><properties><property name=\"startTile\" value=\"true\"/></properties></object>");
        foreach (var e in events)
            objects.Append("<object gid=\"" + e.gid + "\" x=\"" + e.x * 16 + "\" y=\"" + (e.y + 1) * 16 + "\"/>");
        // The width comes from the first row only, so every row must be as long as the first or
        // the tiles shift out of line.
        ScreenManager.mapDictionary[LevelNameEnum.PQTestStage] = XDocument.Parse("<map width=\"" + rows[0].Length + "\" height=\"" + rows.Length + "\">" +
            "<layer><data>" + tiles + "</data></layer><objectgroup>" + objects + "</objectgroup></map>");
        GameplayScreen screen = game.Show(() => new GameplayScreen(1, PlayerSelection.King, LevelNameEnum.PQTestStage, GameModeType.BossRushMode, 0));
        // A hundred frames let the new stage load and the player drop onto the floor before the
        // test takes over.
        game.Frames(100);
        return GameFixture.Field<Level>(screen, "level");
    }

    /// <summary>
    /// Twenty tiles wide and thirteen high: a ledge over columns 9 to 12 of row 4, a one-tile
    /// pillar at column 3 and a block over columns 7 to 9 of row 10, and a pool over columns 11 to
    /// 14 of the floor.
    /// </summary>
    private static readonly string[] room =
    {
        "####################",
        "#..................#",
        "#..................#",
        "#..................#",
        "#........####......#",
        "#..................#",
        "#..................#",
        "#..................#",
        "#..................#",
        "#..................#",
        "#..#...###.........#",
        "###########~~~~#####",
        "####################",
    };

    [Fact]
    public void AnEnemyPickedUpAndThrownComesBackToTheThrower()
    {
        // The enemy walks to and fro on a one-tile pillar; the player lands on it.
        Level level = Play(game, room, 3, 6, (3, 9, (int)EntityType.MOBYM), (8, 9, (int)EntityType.MOBYM));
        Player player = level.Player;
        Event enemy = level.Events[0];
        game.Run(() =>
        {
            // Eight pixels left and thirty-two above the enemy, so the player falls onto it within
            // a couple of frames.
            player.Position = enemy.Position - new Microsoft.Xna.Framework.Vector2(8, 32);
            player.DesiredPosition = player.Position;
        });
        game.Frames(2);
        Assert.Same(enemy, player.standOnEnemy);

        game.Tap(Keys.F);
        // Thirty frames give the grab time to finish before the carried state is checked.
        game.Frames(30);
        Assert.Same(enemy, player.carryingEnemy);
        Assert.Equal(PickupGrabState.PickedUp, enemy.pickupGrabState);

        game.Hold(Keys.D);                // faces the other enemy
        game.Frames(1);
        game.Tap(Keys.G);
        Assert.Null(player.carryingEnemy);
        // It lands by the other enemy, bumps into it and comes back.
        Assert.True(game.FramesUntil(() => enemy.pickupGrabState == PickupGrabState.ReturningToPlayer, 90));
        // Past x 90 the enemy has flown right, toward the second enemy at x 128, instead of
        // falling by the player.
        Assert.True(enemy.Position.X > 90);

        Assert.True(game.FramesUntil(() => player.carryingEnemy == enemy, 120));
    }

    [Fact]
    public void AWalkerTurnsAtTheEdgeOfALedge()
    {
        // The walker starts on the ledge that spans x 144 to 207.
        Level level = Play(game, room, 3, 9, (10, 3, (int)EntityType.MOBYM));
        Event walker = level.Events[0];
        var facings = new HashSet<Facing>();
        for (int i = 0; i < 40; i++)
        {
            game.Frames(10);
            facings.Add(walker.Facing);
            // Y stays 48, row 3, on every check and X stays between 144 and 192, so the walker
            // never steps off either end.
            Assert.Equal(48, walker.Position.Y);
            Assert.InRange(walker.Position.X, 144, 192);
        }
        // Sampled every ten frames for four hundred frames, both facings must show up, so it
        // turned at least once.
        Assert.Equal(2, facings.Count);
    }

    [Fact]
    public void AnIceDudeFreezesTheWaterItWalksOnto()
    {
        // The ice dude starts at column 10, just left of the pool that begins at column 11.
        Level level = Play(game, room, 1, 9, (10, 10, (int)EntityType.ICE_DUDE));
        Event iceDude = level.Events[0];
        iceDude.Facing = Facing.right;
        // Column 12 is x 192, one tile into the pool.
        Assert.True(game.FramesUntil(() => iceDude.Position.X >= 12 * 16, 200));
        // Over the middle of the pool, on ice that it froze as it walked on.
        Assert.Equal(160, iceDude.Position.Y);
        // All four pool tiles must be solid, including those the ice dude has not reached yet.
        for (int x = 11; x < 15; x++)
            Assert.Equal(CurseOfTheCrescentIsleDX.Collision.CollisionType.Impassable, level.getTile(x, 11).CollisionType);
    }

    [Fact]
    public void APlayerWhoWalksOutOfDeepWaterIsNotHurtOnDryGround()
    {
        string[] pool =
        {
            "##########",
            "#........#",
            "#........#",
            "#........#",
            "#........#",
            "#....===.#",
            "##########",
        };
        // The player starts in tile (6, 4), right above the deep water in columns 5 to 7 of row 5.
        Level level = Play(game, pool, 6, 4);
        Player player = level.Player;
        int health = player.Health;
        // Confirms the start really is in the water before the walk out.
        Assert.True(player.WaterRippling);
        game.Hold(Keys.A);
        // Below x 48 the player is on dry floor left of the pool.
        Assert.True(game.FramesUntil(() => player.Position.X < 48, 200));
        game.Hold();
        // Four hundred idle frames give any damage from the water time to land.
        game.Frames(400);
        Assert.Equal(health, player.Health);
    }

    [Fact]
    public void SpawnSmokeFillsItsGrid()
    {
        Level level = Play(game, room, 3, 9);
        int before = level.Events.Count;
        game.Run(() => level.Player.Level.spawnEvent(new Microsoft.Xna.Framework.Vector2(80, 80), EntityType.DRILL)
            .spawnSmoke(new Microsoft.Xna.Framework.Vector2(80, 80), new Microsoft.Xna.Framework.Rectangle(0, 0, 32, 16), 5, -50, 50, -100, 100));
        // One drill plus a 7 by 4 grid of smoke over the 32 by 16 rectangle.
        Assert.Equal(1 + 7 * 4, level.Events.Count - before);
        // The drill is added first, so everything after it must be smoke.
        Assert.All(level.Events.Skip(before + 1), smoke => Assert.Equal(EntityType.SMOKE, smoke.Type));
    }
}
