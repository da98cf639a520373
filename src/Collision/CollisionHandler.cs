/*
 * Resolves collisions for players and events, first against level tiles and then against each
 * other. The level overloads send players through HandleCollisionsRedux. That method tallies
 * overlap depths from every nearby impassable tile, applies the depth most tiles agree on, and
 * then runs once more. Events go through HandleCollisions, which pushes the entity out of each
 * overlapping tile in turn. The group overloads pair players with events and events with events;
 * only the first entity of a pair is pushed, and both sides then get hitTop, hitBottom, hitLeft or
 * hitRight callbacks. Events that leave the level are removed or flagged for respawn, and the
 * depth dictionaries and doAgain are reused by every Redux call.
 */
using System;
using System.Collections.Generic;
using CurseOfTheCrescentIsleDX.Common;
using CurseOfTheCrescentIsleDX.Physics;
using CurseOfTheCrescentIsleDX.LevelProcessing;
using CurseOfTheCrescentIsleDX.Gameplay;
using CurseOfTheCrescentIsleDX.ScreenManagerGroup;
using CurseOfTheCrescentIsleDX.Steamworks;
using Microsoft.Xna.Framework;

namespace CurseOfTheCrescentIsleDX.Collision {
    public class CollisionHandler {
        /// <summary>
        /// Maps each distinct signed X overlap depth found against impassable tiles in the current
        /// Redux pass to the number of tiles that produced it. Keys are exact float values, so only
        /// identical depths share a count.
        /// </summary>
        private Dictionary<float, int> xDepth = new Dictionary<float, int>(20);
        /// <summary>
        /// For each X depth key, the last tile that produced it. This tile becomes the other party
        /// in the hit callbacks when that depth wins the vote.
        /// </summary>
        private Dictionary<float, Entity> xDepthEntity = new Dictionary<float, Entity>(20);
        /// <summary>
        /// The Y counterparts of xDepth and xDepthEntity, filled the same way from the same tiles.
        /// </summary>
        private Dictionary<float, int> yDepth = new Dictionary<float, int>(20);
        private Dictionary<float, Entity> yDepthEntity = new Dictionary<float, Entity>(20);
        /// <summary>
        /// Makes HandleCollisionsRedux run twice per entity. It is true when a call starts and is
        /// set false before the recursive call. The inner call sets it back to true, so the next
        /// entity starts fresh.
        /// </summary>
        private bool doAgain = true;
        public CollisionHandler() { }

        #region Group Collision

        /// <summary>
        /// Runs the single-pass tile resolver on every entity in list order, with no on-screen
        /// filter.
        /// </summary>
        public void resolveCollisionWithLevel(List<PhysicsEntity> groupA, Level level) {
            for(int i = 0; i < groupA.Count; i++) {
                HandleCollisions(groupA[i], level);
            }
        }

        /// <summary>
        /// Only events that are on screen and flagged collidesWithLevel are resolved here.
        /// Off-screen events also skip the out-of-bounds removal inside HandleCollisions.
        /// </summary>
        public void resolveCollisionWithLevel(List<Event> groupA, Level level) {
            for(int i = 0; i < groupA.Count; i++) {
                Event ent = groupA[i];
                if(!ent.onScreen) {
                    continue;
                }
                if(ent.collidesWithLevel) {
                    HandleCollisions(ent, level);
                }
            }
        }

        /// <summary>
        /// Players use the two-pass voting resolver and are processed whether or not they are on
        /// screen.
        /// </summary>
        public void resolveCollisionWithLevel(List<Player> groupA, Level level) {
            for(int i = 0; i < groupA.Count; i++) {
                Player ent = groupA[i];
                HandleCollisionsRedux(ent, level);
            }
        }

        /// <summary>
        /// Player-event contact. Heart, coin and spit rock hand the event to the player or the
        /// level and return at once when the desired hitboxes overlap, so they never push the
        /// player or fire hit callbacks. When they don't overlap, control falls through to the
        /// checks below.
        /// </summary>
        private void HandleCollision(Player a, Event b) {
            Player player = a;
            Event entity = b;

            if(entity.Type == EntityType.HEART) {
                Rectangle playerHitbox = player.DesiredHitboxWorld();
                if(playerHitbox.Intersects(entity.DesiredHitboxWorld())) {
                    player.AddHealth(entity);
                    return;
                }
            }
            if(entity.Type == EntityType.COIN) {
                Rectangle playerHitbox = player.DesiredHitboxWorld();
                if(playerHitbox.Intersects(entity.DesiredHitboxWorld())) {
                    player.Level.addCoin(entity);
                    return;
                }
            }

            if(entity.Type == EntityType.SPIT_ROCK) {
                Rectangle playerHitbox = player.DesiredHitboxWorld();
                if(playerHitbox.Intersects(entity.DesiredHitboxWorld())) {
                    player.LoseHealth(entity);
                    return;
                }
            }
            // An overlapped end tile only stores its WarpLocation on the player; nothing moves
            // here.
            if(entity.EndTile) {
                Rectangle playerHitbox = player.DesiredHitboxWorld();
                if(playerHitbox.Intersects(entity.DesiredHitboxWorld())) {
                    a.WarpAvailable = entity.WarpLocation;
                    return;
                }
            }
            // Fire flippers get neither a push nor callbacks from a player contact.
            if(entity.Type == EntityType.FIRE_FLIPPER) {
                return;
            }
            if(a == null || b == null || a.CollisionType == CollisionType.None || b.CollisionType == CollisionType.None || !a.Active || !b.Active) {
                return;
            }

            // Only the player (a) can be moved, and only when the event is Impassable and the
            // player is Movable. Other collision types still get callbacks and the position
            // commit.
            Vector2 depth = RectangleExtensions.GetIntersectionDepth(a.DesiredHitboxWorld(), b.DesiredHitboxWorld());
            if(depth != Vector2.Zero) {
                float absDepthX = Math.Abs(depth.X);
                float absDepthY = Math.Abs(depth.Y);
                // Resolve the collision along the shallow axis.
                if(absDepthY < absDepthX) {
                    float a_bottom = a.PreviousBottom;
                    float b_top = b.HitboxWorld().Top;

                    if(b.CollisionType == CollisionType.Impassable && a.Movable) {
                        a.DesiredPosition = new Vector2(a.DesiredPosition.X, a.DesiredPosition.Y + depth.Y);
                    }
                } else {
                    if(b.CollisionType == CollisionType.Impassable && a.Movable) {
                        a.DesiredPosition = new Vector2(a.DesiredPosition.X + depth.X, a.DesiredPosition.Y);
                    }
                }
                // handleHitCallbacks treats equal depths as top/bottom contact, so an equal-depth
                // overlap is pushed along X but reported as vertical.
                handleHitCallbacks(a, b, absDepthX, absDepthY);
                // Committing DesiredPosition makes the push final for this pair, and later pairs
                // start from the moved hitbox.
                a.Position = a.DesiredPosition;
            }
        }

        /// <summary>
        /// Picks the touching faces with the same shallow-axis rule, but equal depths count as
        /// vertical here. In vertical contact, the entity with the larger hitbox Y, which is lower
        /// on screen in Y-down coordinates, is hit on its top. Example: a.Y 100 and b.Y 80 give
        /// a.hitTop(b) and b.hitBottom(a).
        /// </summary>
        private void handleHitCallbacks(Entity a, Entity b, float depthX, float depthY) {
            if(depthY <= depthX) {

                if(a.HitboxWorld().Y > b.HitboxWorld().Y) {
                    a.hitTop(b);
                    b.hitBottom(a);
                } else {
                    a.hitBottom(b);
                    b.hitTop(a);
                }
            } else if(depthY > depthX) {//sides
                // Side contact: the entity further right, with the larger hitbox X, gets hitLeft
                // and the other gets hitRight.
                if(a.HitboxWorld().X > b.HitboxWorld().X) {
                    a.hitLeft(b);
                    b.hitRight(a);
                } else {
                    a.hitRight(b);
                    b.hitLeft(a);
                }
            }
        }

        /// <summary>
        /// Same face logic for two events, with both callbacks given the live objects. Used when
        /// the level's player has isPrincess set.
        /// </summary>
        private void handleHitCallbacksNoCopy(Event a, Event b, float depthX, float depthY) {
            if(depthY <= depthX) {

                if(a.HitboxWorld().Y > b.HitboxWorld().Y) {
                    a.hitTop(b);
                    b.hitBottom(a);
                } else {
                    a.hitBottom(b);
                    b.hitTop(a);
                }
            } else if(depthY > depthX) {//sides
                if(a.HitboxWorld().X > b.HitboxWorld().X) {
                    a.hitLeft(b);
                    b.hitRight(a);
                } else {
                    a.hitRight(b);
                    b.hitLeft(a);
                }
            }
        }

        /// <summary>
        /// Takes a.Clone() before any callback runs and gives that object to b instead of a, so b's
        /// callback never sees changes made by a's own callback. a still reacts to the live b.
        /// </summary>
        private void handleHitCallbacks(Event a, Event b, float depthX, float depthY) {
            Event a_copy = a.Clone();
            if(depthY <= depthX) {

                if(a.HitboxWorld().Y > b.HitboxWorld().Y) {
                    a.hitTop(b);
                    b.hitBottom(a_copy);
                } else {
                    a.hitBottom(b);
                    b.hitTop(a_copy);
                }
            } else if(depthY > depthX) {//sides
                if(a.HitboxWorld().X > b.HitboxWorld().X) {
                    a.hitLeft(b);
                    b.hitRight(a_copy);
                } else {
                    a.hitRight(b);
                    b.hitLeft(a_copy);
                }
            }
        }

        /// <summary>
        /// Generic pair. The Event and Player split only serves the StartTile test: a player
        /// touching a start-tile event gets no push and no callbacks.
        /// </summary>
        private void HandleCollision(Entity a, Entity b) {
            if(a != null && b != null) {
                if(a is Player && b is Event || a is Event && b is Player) {
                    Event e;
                    Player p;
                    if(a is Event) {
                        e = (Event)a;
                        p = (Player)b;
                    } else {
                        e = (Event)b;
                        p = (Player)a;
                    }

                    if(e.StartTile) {
                        return;
                    }
                }
            }

            // A pair is dropped when either side is null, both are the same object, either has no
            // collision type, or either is inactive.
            if(a == null || b == null || a == b || a.CollisionType == CollisionType.None || b.CollisionType == CollisionType.None || !a.Active || !b.Active) {
                return;
            }

            Vector2 depth = RectangleExtensions.GetIntersectionDepth(a.DesiredHitboxWorld(), b.DesiredHitboxWorld());
            if(depth != Vector2.Zero) {
                float absDepthX = Math.Abs(depth.X);
                float absDepthY = Math.Abs(depth.Y);
                // Resolve the collision along the shallow axis.
                if(absDepthY < absDepthX) {
                    float a_bottom = a.PreviousBottom;
                    float b_top = b.HitboxWorld().Top;

                    if(b.CollisionType == CollisionType.Impassable && a.Movable) {
                        a.DesiredPosition = new Vector2(a.DesiredPosition.X, a.DesiredPosition.Y + depth.Y);
                    }
                } else {
                    if(b.CollisionType == CollisionType.Impassable && a.Movable) {
                        a.DesiredPosition = new Vector2(a.DesiredPosition.X + depth.X, a.DesiredPosition.Y);
                    }
                }
                // a and b are typed Entity here, so the Entity overload of handleHitCallbacks is
                // chosen even when both are events.
                handleHitCallbacks(a, b, absDepthX, absDepthY);
                a.Position = a.DesiredPosition;
            }
        }


        /// <summary>
        /// Event-event pair. Besides the usual guards, the long condition skips pairs that must
        /// pass through each other. These are a boss body with its own eyes or shots, eyes with
        /// eyes, mashers with mashers, the third boss or its eye with horizontal fire, and
        /// horizontal with vertical fire. Both orders are listed because the caller gives each pair
        /// only once, in list order.
        /// </summary>
        private void HandleCollision(Event a, Event b) {
            if(a == null || b == null || a == b || a.CollisionType == CollisionType.None || b.CollisionType == CollisionType.None || !a.Active || !b.Active ||
                (a.Type == EntityType.BOSS1 && b.Type == EntityType.BOSS1_EYE ||
                 b.Type == EntityType.BOSS1 && a.Type == EntityType.BOSS1_EYE ||
                 a.Type == EntityType.BOSS1_EYE && b.Type == EntityType.BOSS1_EYE ||
                 b.Type == EntityType.BOSS1_EYE && a.Type == EntityType.BOSS1_EYE ||
                 a.Type == EntityType.BOSS2 && b.Type == EntityType.BOSS2_SHOT ||
                 b.Type == EntityType.BOSS2 && a.Type == EntityType.BOSS2_SHOT ||
                a.Type == EntityType.BOSS3 && (b.Type == EntityType.BOSS3_EYE||b.Type == EntityType.HORIZONTAL_FIRE) ||
                b.Type == EntityType.BOSS3 && (a.Type == EntityType.BOSS3_EYE||a.Type == EntityType.HORIZONTAL_FIRE) ||
                a.Type == EntityType.BOSS3_EYE && b.Type == EntityType.HORIZONTAL_FIRE ||
                b.Type == EntityType.BOSS3_EYE && a.Type == EntityType.HORIZONTAL_FIRE ||
                a.Type == EntityType.BOSS4 && b.Type == EntityType.BOSS4_SHOT ||
                b.Type == EntityType.BOSS4 && a.Type == EntityType.BOSS4_SHOT ||
                (a.Type == EntityType.SPIKY_MASHER_LEFT_RIGHT || a.Type == EntityType.SPIKY_MASHER_UP_DOWN) && (b.Type == EntityType.SPIKY_MASHER_LEFT_RIGHT || b.Type == EntityType.SPIKY_MASHER_UP_DOWN) ||
                a.Type == EntityType.HORIZONTAL_FIRE && b.Type == EntityType.VERTICAL_FIRE ||
                b.Type == EntityType.HORIZONTAL_FIRE && a.Type == EntityType.VERTICAL_FIRE)){
                return;
            }

            Vector2 depth = RectangleExtensions.GetIntersectionDepth(a.DesiredHitboxWorld(), b.DesiredHitboxWorld());
            if(depth != Vector2.Zero) {
                float absDepthX = Math.Abs(depth.X);
                float absDepthY = Math.Abs(depth.Y);
                // Resolve the collision along the shallow axis.
                if(a.Type != EntityType.VERTICAL_FIRE) {
                    if(absDepthY < absDepthX) {
                        float a_bottom = a.PreviousBottom;
                        float b_top = b.HitboxWorld().Top;

                        if(b.CollisionType == CollisionType.Impassable && a.Movable) {
                            a.DesiredPosition = new Vector2(a.DesiredPosition.X, a.DesiredPosition.Y + depth.Y);
                        }
                    } else {
                        if(b.CollisionType == CollisionType.Impassable && a.Movable) {
                            a.DesiredPosition = new Vector2(a.DesiredPosition.X + depth.X, a.DesiredPosition.Y);
                        }
                    }
                }
                // The player is reached through a.Level, so a needs a level with a player. The
                // flag decides whether b's callback gets the live a or the clone.
                if (a.Level.Player.isPrincess) {
                    handleHitCallbacksNoCopy(a, b, absDepthX, absDepthY);
                } else {
                    handleHitCallbacks(a, b, absDepthX, absDepthY);
                }

                a.Position = a.DesiredPosition;
            }
        }

        /// <summary>
        /// Each player is always the first entity, so only the player can be pushed. An on-screen
        /// player is tested only against on-screen events; an off-screen player is tested against
        /// every event.
        /// </summary>
        public void resolveCollisionWithGroups(List<Player> groupA, List<Event> groupB) {
            for(int i = 0; i < groupA.Count; i++) {
                Player ent1 = groupA[i];
                if(ent1.onScreen) {
                    for(int j = 0; j < groupB.Count; j++) {
                        Event ent2 = groupB[j];
                        if(ent2.onScreen) {
                            HandleCollision(ent1, ent2);
                        }
                    }
                } else {
                    for(int j = 0; j < groupB.Count; j++) {
                        Event ent2 = groupB[j];
                        HandleCollision(ent1, ent2);
                    }
                }
            }
        }

        /// <summary>
        /// groupB is indexed from i + 1. With the same list passed twice, each unordered pair is
        /// handled once, and the earlier event is always a and the one that can be pushed. Both
        /// sides must be on screen and flagged collidesWithEnemies.
        /// </summary>
        public void resolveCollisionWithGroups(List<Event> groupA, List<Event> groupB) {
            for(int i = 0; i < groupA.Count; i++) {
                Event ent1 = groupA[i];
                if(ent1 != null && ent1.collidesWithEnemies && ent1.onScreen) {
                    for(int j = i + 1; j < groupB.Count; j++) {
                        Event ent2 = groupB[j];
                        if(ent2.onScreen && ent2.collidesWithEnemies) {
                            HandleCollision(ent1, ent2);
                        }
                    }
                }
            }
        }
        #endregion Group Collision


        /// <summary>
        /// Player tile resolver. Platforms landed on are handled at once and end the pass.
        /// Otherwise every impassable overlap votes with its X and Y depths, and a single push
        /// along the winning axis is applied before the second pass fixes what is left.
        /// </summary>
        private void HandleCollisionsRedux(PhysicsEntity entity, Level level) {
            if(entity == null) {
                return;
            }
            if(entity is Event) {
                // The exit test covers more than one tile left of zero, past the right edge, and
                // below the bottom; nothing is checked above the top. Listed enemy types are
                // flagged for respawn, other events are removed, and the first boss and
                // second-boss shots are exempt.
                if(entity.Position.X < -1 * Global.TileSizeX || entity.Position.X > (level.Width * Global.TileSizeX) || entity.Position.Y > (level.Height * Global.TileSizeY)) {
                    Event e = (Event)entity;
                    if(e.Type != EntityType.BOSS1 && e.Type != EntityType.BOSS2_SHOT) {
                        if(e.Type == EntityType.MOBYM || e.Type == EntityType.DRILL || e.Type == EntityType.WOOD_MOBYM || e.Type == EntityType.HOURGLASS || e.Type == EntityType.SHELL_SPITTER || e.Type == EntityType.GRAVITY_FLIPPER || e.Type == EntityType.CARFEE || e.Type == EntityType.ICE_DUDE || e.Type == EntityType.WOOD_MOBYM || e.Type == EntityType.SHRINKER_GROWER) {
                            e.ReadyForRespawn = true;
                        } else {
                            level.removeEvent(e);
                        }
                        return;
                    }
                }
            }

            if(entity.CollisionType == CollisionType.None) {
                return;
            }

            Rectangle bounds = entity.DesiredHitboxWorld();

            // The scan window is the hitbox's tile span plus one margin tile on each side. Example
            // with 16-px tiles: Left 40 and Right 56 give leftTile floor(2.5)-1 = 1 and rightTile
            // ceil(3.5)+1 = 5, so columns 1 to 5 are scanned.
            int leftTile = (int)Math.Floor((float)bounds.Left / Global.TileSizeX) - 1;
            int rightTile = (int)Math.Ceiling(((float)bounds.Right / Global.TileSizeX)) + 1;
            int topTile = (int)Math.Floor((float)bounds.Top / Global.TileSizeY) - 1;
            int bottomTile = (int)Math.Ceiling(((float)bounds.Bottom / Global.TileSizeY)) + 1;

            // The tallies are cleared on every call, so the second pass votes again from scratch
            // using the hitbox after the first push.
            xDepth.Clear();
            xDepthEntity.Clear();
            yDepth.Clear();
            yDepthEntity.Clear();

            for(int y = topTile; y <= bottomTile; ++y) {
                for(int x = leftTile; x <= rightTile; ++x) {
                    Entity tile = level.getTile(x, y);
                    if(tile == null || !tile.Active) {
                        continue;
                    }
                    CollisionType collisionType = tile.CollisionType;
                    if(collisionType == CollisionType.None) {
                        continue;
                    }
                    Rectangle Bounds = tile.HitboxWorld();

                    Vector2 depth = RectangleExtensions.GetIntersectionDepth(bounds, Bounds);
                    if(depth != Vector2.Zero) {
                        // Only impassable tiles vote, and each adds one count to its X depth and
                        // one to its Y depth. Example: three floor tiles each overlapping by Y -2
                        // with different X depths give yDepth[-2] = 3, while each X depth gets 1,
                        // so the Y push wins.
                        if(collisionType == CollisionType.Impassable) {
                            if(xDepth.ContainsKey(depth.X)) {
                                xDepth[depth.X] = xDepth[depth.X] + 1;
                                xDepthEntity[depth.X] = tile;
                            } else {
                                xDepth.Add(depth.X, 1);
                                xDepthEntity.Add(depth.X, tile);
                            }
                            if(yDepth.ContainsKey(depth.Y)) {
                                yDepth[depth.Y] = yDepth[depth.Y] + 1;
                                yDepthEntity[depth.Y] = tile;
                            } else {
                                yDepth.Add(depth.Y, 1);
                                yDepthEntity.Add(depth.Y, tile);
                            }
                        }
                        // The gravity direction comes from Acceleration.Y. With positive
                        // acceleration, a platform catches the entity only if its previous bottom
                        // was at or above the tile top. With negative acceleration, its previous
                        // top (PreviousBottom minus height) must be at or below the tile bottom.
                        // In both cases the Y overlap must be the shallower one, and with zero
                        // acceleration platforms never catch.
                        if(entity.Acceleration.Y > 0) {
                            if(entity.PreviousBottom <= Bounds.Top && collisionType == CollisionType.Platform && Math.Abs(depth.Y) < Math.Abs(depth.X)) {
                                entity.DesiredPosition = new Vector2(entity.DesiredPosition.X, entity.DesiredPosition.Y + depth.Y);
                                bounds = entity.DesiredHitboxWorld();
                                handleHitCallbacks(entity, tile, Math.Abs(depth.X), Math.Abs(depth.Y));
                                entity.Position = entity.DesiredPosition;
                                entity.PreviousBottom = bounds.Bottom;
                                // Returning here skips the voting below. Any impassable depths
                                // gathered so far are dropped for this pass. The recursion at the
                                // end is skipped too, so doAgain is set back for the next entity.
                                doAgain = true;
                                return;
                            }
                        } else if(entity.Acceleration.Y < 0) {
                            // Mirror of the landing case above, for negative acceleration: the
                            // platform's bottom face acts as the floor.
                            if(entity.PreviousBottom - entity.HitboxWorld().Height >= Bounds.Bottom && collisionType == CollisionType.Platform && Math.Abs(depth.Y) < Math.Abs(depth.X)) {
                                entity.DesiredPosition = new Vector2(entity.DesiredPosition.X, entity.DesiredPosition.Y + depth.Y);
                                bounds = entity.DesiredHitboxWorld();
                                handleHitCallbacks(entity, tile, Math.Abs(depth.X), Math.Abs(depth.Y));
                                entity.Position = entity.DesiredPosition;
                                entity.PreviousBottom = bounds.Bottom;
                                doAgain = true;
                                return;
                            }
                        }
                    }
                }
            }

            // Picks the X depth with the highest count, with max.X holding the depth and max.Y the
            // count. Only a strictly greater count replaces the current pick, so ties keep the
            // first key in dictionary enumeration order.
            Vector2 max = Vector2.Zero;
            foreach(KeyValuePair<float, int> kvp in xDepth) {
                if(kvp.Value > max.Y) {
                    max = new Vector2(kvp.Key, kvp.Value);
                }
            }

            // Same selection for Y into max2, with max2.X as the depth and max2.Y as the count.
            Vector2 max2 = Vector2.Zero;
            foreach(KeyValuePair<float, int> kvp in yDepth) {
                if(kvp.Value > max2.Y) {
                    max2 = new Vector2(kvp.Key, kvp.Value);
                }
            }
            // When no impassable tile overlapped, both stay zero and nothing is pushed.
            if(max != Vector2.Zero || max2 != Vector2.Zero) {
                // More X votes give a horizontal push. Passing 99 as depthY makes
                // handleHitCallbacks report side contact whenever |max.X| is below 99. The branch
                // below passes 99 as depthX to force top/bottom contact.
                if(max.Y > max2.Y) {
                    entity.DesiredPosition = new Vector2(entity.DesiredPosition.X + max.X, entity.DesiredPosition.Y);
                    bounds = entity.DesiredHitboxWorld();
                    handleHitCallbacks(entity, xDepthEntity[max.X], Math.Abs(max.X), 99);
                } else if(max.Y < max2.Y) {
                    entity.DesiredPosition = new Vector2(entity.DesiredPosition.X, entity.DesiredPosition.Y + max2.X);
                    bounds = entity.DesiredHitboxWorld();
                    handleHitCallbacks(entity, yDepthEntity[max2.X], 99, Math.Abs(max2.X));
                } else {
                    // Equal vote counts push along the axis with the smaller magnitude. Example:
                    // max.X -4 and max2.X 6 push X by -4.
                    if(Math.Abs(max.X) < Math.Abs(max2.X)) {
                        entity.DesiredPosition = new Vector2(entity.DesiredPosition.X + max.X, entity.DesiredPosition.Y);
                        bounds = entity.DesiredHitboxWorld();
                        handleHitCallbacks(entity, xDepthEntity[max.X], Math.Abs(max.X), Math.Abs(max2.X));
                    } else if(Math.Abs(max.X) > Math.Abs(max2.X)) {
                        entity.DesiredPosition = new Vector2(entity.DesiredPosition.X, entity.DesiredPosition.Y + max2.X);
                        bounds = entity.DesiredHitboxWorld();
                        handleHitCallbacks(entity, yDepthEntity[max2.X], Math.Abs(max.X), Math.Abs(max2.X));
                    } else {
                        // Equal counts and equal magnitudes: with Velocity.Y > 0 and a positive Y
                        // depth, only Y is pushed; otherwise both axes are pushed. Both cases pass
                        // equal depths with the Y tile, so the callbacks report top/bottom
                        // contact.
                        if(Math.Abs(max.X) == Math.Abs(max2.X)) {
                            if(entity.Velocity.Y > 0 && max2.X > 0) {
                                entity.DesiredPosition = new Vector2(entity.DesiredPosition.X, entity.DesiredPosition.Y + max2.X);
                                bounds = entity.DesiredHitboxWorld();
                                handleHitCallbacks(entity, yDepthEntity[max2.X], Math.Abs(max.X), Math.Abs(max2.X));
                            } else {
                                entity.DesiredPosition = new Vector2(entity.DesiredPosition.X + max.X, entity.DesiredPosition.Y + max2.X);
                                bounds = entity.DesiredHitboxWorld();
                                handleHitCallbacks(entity, yDepthEntity[max2.X], Math.Abs(max.X), Math.Abs(max2.X));
                            }
                        }
                    }
                }
            }

            // bounds reflects any push, and later platform tests, including the second pass,
            // compare against this PreviousBottom.
            entity.PreviousBottom = bounds.Bottom;
            entity.Position = entity.DesiredPosition;
            // The outer call sees doAgain true, clears it and recurses once. The inner call sees
            // false, restores true and returns.
            if(doAgain) {
                doAgain = false;
                HandleCollisionsRedux(entity, level);
            } else {
                doAgain = true;
            }
        }

        /// <summary>
        /// Single-pass resolver for events and other physics entities. Tiles are visited row by row
        /// and each push updates bounds at once, so tiles tested later see the moved hitbox.
        /// </summary>
        private void HandleCollisions(PhysicsEntity entity, Level level) {
            if(entity == null || !entity.Active) {
                return;
            }
            if(entity is Event) {
                if(entity.Position.X < -1 * Global.TileSizeX || entity.Position.X > (level.Width * Global.TileSizeX) || entity.Position.Y > (level.Height * Global.TileSizeY)) {
                    // The third boss's eye is never removed here, wherever it goes.
                    if(entity.Type != EntityType.BOSS3_EYE) {
                        if(entity is Event) {
                            if(entity.Type == EntityType.MOBYM || entity.Type == EntityType.DRILL || entity.Type == EntityType.WOOD_MOBYM ||
                                entity.Type == EntityType.HOURGLASS || entity.Type == EntityType.SHELL_SPITTER || entity.Type == EntityType.GRAVITY_FLIPPER ||
                                entity.Type == EntityType.CARFEE || entity.Type == EntityType.ICE_DUDE || entity.Type == EntityType.WOOD_MOBYM || entity.Type == EntityType.SHRINKER_GROWER) {

                                // A type already flagged for respawn returns early, so it spawns
                                // no further ghosts while it stays flagged.
                                if(((Event)entity).ReadyForRespawn) {
                                    return;
                                }
                                ScreenManager.steamSingleton.setAchievement(Achievement.ACH_GHOST);
                                // Position parity chooses the ghost: an even whole X spawns GHOST_MAN
                                // and an odd X spawns GHOST_WOMAN. CARFEE always spawns GHOST_MAN.
                                // The ghost appears 32 px above the exit point.
                                if((int)entity.Position.X % 2 == 0 || entity.Type == EntityType.CARFEE) {
                                    level.spawnEvent(entity.Position + new Vector2(0, -32), EntityType.GHOST_MAN);
                                    if(entity.Type == EntityType.CARFEE) {
                                        ScreenManager.steamSingleton.setAchievement(Achievement.ACH_CARFEE_DEATH);
                                    }
                                } else {
                                    level.spawnEvent(entity.Position + new Vector2(0, -32), EntityType.GHOST_WOMAN);
                                }
                                ((Event)entity).ReadyForRespawn = true;
                                entity.Visible = false;
                                return;
                            }

                        }
                        // Any other event that leaves the level is removed.
                        level.removeEvent((Event)entity);
                    }
                    return;
                }
            }

            if(entity.CollisionType == CollisionType.None) {
                return;
            }

            Rectangle bounds = entity.DesiredHitboxWorld();

            // Same scan window as HandleCollisionsRedux: the hitbox's tile span plus one margin
            // tile on each side.
            int leftTile = (int)Math.Floor((float)bounds.Left / Global.TileSizeX) - 1;
            int rightTile = (int)Math.Ceiling(((float)bounds.Right / Global.TileSizeX)) + 1;
            int topTile = (int)Math.Floor((float)bounds.Top / Global.TileSizeY) - 1;
            int bottomTile = (int)Math.Ceiling(((float)bounds.Bottom / Global.TileSizeY)) + 1;

            for(int y = topTile; y <= bottomTile; ++y) {
                for(int x = leftTile; x <= rightTile; ++x) {
                    Entity tile = level.getTile(x, y);
                    if(tile == null || !tile.Active) {
                        continue;
                    }
                    CollisionType collisionType = tile.CollisionType;
                    if(collisionType == CollisionType.None) {
                        continue;
                    }
                    Rectangle Bounds = tile.HitboxWorld();
                    Vector2 depth = RectangleExtensions.GetIntersectionDepth(bounds, Bounds);
                    if(depth != Vector2.Zero) {
                        float absDepthX = Math.Abs(depth.X);
                        float absDepthY = Math.Abs(depth.Y);

                        if(entity is Player) {
                            float velocityY = ((Player)entity).Velocity.Y;
                        }

                        // Platforms always take this vertical branch whatever the depths. They
                        // push only when the previous bottom was at or above the tile top, so an
                        // entity rising through a platform from below is not stopped.
                        if(absDepthY < absDepthX || collisionType == CollisionType.Platform) {
                            if(entity.PreviousBottom <= Bounds.Top && collisionType == CollisionType.Platform) {
                                entity.DesiredPosition = new Vector2(entity.DesiredPosition.X, entity.DesiredPosition.Y + depth.Y);
                                bounds = entity.DesiredHitboxWorld();
                            }
                            if(collisionType == CollisionType.Impassable && entity.Movable) {
                                entity
                                    .DesiredPosition = new Vector2(entity.DesiredPosition.X, entity.DesiredPosition.Y + depth.Y);

                                bounds = entity.DesiredHitboxWorld();
                            }
                        } else {
                            // Horizontal pushes are skipped for the bottom margin row, so floor
                            // tiles below the entity never shove it sideways.
                            if(collisionType == CollisionType.Impassable
                                && y != bottomTile
                                && entity.Movable) {
                                entity.DesiredPosition = new Vector2(entity.DesiredPosition.X + depth.X, entity.DesiredPosition.Y);
                                bounds = entity.DesiredHitboxWorld();
                            }
                        }
                        // Callbacks fire for impassable tiles and for platforms landed on from
                        // above, using the depths measured before any push from this tile.
                        if(collisionType == CollisionType.Impassable || entity.PreviousBottom <= Bounds.Top && collisionType == CollisionType.Platform) {
                            handleHitCallbacks(entity, tile, absDepthX, absDepthY);
                        }
                    }
                }
            }
            // PreviousBottom is taken from the last pushed hitbox and serves as the next platform
            // test's reference.
            entity.PreviousBottom = bounds.Bottom;
            entity.Position = entity.DesiredPosition;
        }

        /// <summary>
        /// Scans one tile column from topTile to bottomTile and merges vertically adjacent solid
        /// tiles into one rectangle. Only a run taller than one tile is resolved: the entity's
        /// Position, not DesiredPosition, moves along X, and tileInFrontOfYou steps one column back
        /// against the X velocity.
        /// </summary>
        private void CheckTilesInFront(PhysicsEntity entity, Level level, ref Rectangle bounds, int topTile, int bottomTile, ref int tileInFrontOfYou) {
            Rectangle lastTile = Rectangle.Empty;
            int colTile = -1;
            Entity col = null;
            for(int i = topTile; i <= bottomTile; i++) {
                Entity tile = level.getTile(tileInFrontOfYou, i);
                if(tile == null || !tile.Active) {
                    continue;
                }
                if(tile.CollisionType == CollisionType.None) {
                    continue;
                }
                // An empty lastTile means no run has started. A later tile extends the run only
                // when it sits in the row right after the run's last tile, so after a gap further
                // tiles are ignored. Example: solid rows 3, 4 and 6 give a run over rows 3 and 4.
                if(lastTile == Rectangle.Empty) {
                    colTile = i;
                    lastTile = tile.HitboxWorld();
                } else if(colTile == i - 1) {
                    colTile = i;
                    lastTile = new Rectangle(lastTile.X, lastTile.Y, lastTile.Width, lastTile.Height + tile.HitboxWorld().Height);
                }

                // The tile at row topTile + 1, if that row is solid, is the one passed to the hit
                // callbacks.
                if(i == topTile + 1) {
                    col = tile;
                }
            }
            if(lastTile.Height > Global.TileSizeY) {
                Vector2 depth = RectangleExtensions.GetIntersectionDepth(bounds, lastTile);
                if(depth != Vector2.Zero) {
                    float absDepthX = Math.Abs(depth.X);
                    float absDepthY = Math.Abs(depth.Y);
                    // Here an overlap that is deeper vertically counts as side contact and is
                    // pushed along X.
                    if(absDepthY >= absDepthX) {
                        entity.Position = new Vector2(entity.Position.X + depth.X, entity.Position.Y);
                        bounds = entity.HitboxWorld();
                        if(entity.Velocity.X > 0) {
                            tileInFrontOfYou = tileInFrontOfYou - 1;
                        } else {
                            tileInFrontOfYou = tileInFrontOfYou + 1;
                        }
                        handleHitCallbacks(entity, col, absDepthX, absDepthY);
                    }
                }
            }
        }

        /// <summary>
        /// Row counterpart of CheckTilesInFront, merging horizontally adjacent solid tiles in
        /// bottomTile. First comes a high-speed case: above maxVelocityX, with the bottom moved at
        /// most 2 px since the last frame, a solid left tile, an empty tile next to it and a solid
        /// right tile. The entity then keeps its height over the gap by snapping Y to a tile
        /// multiple, and bottomTile drops by one. Example with 16-px tiles: Y 70 becomes 70 - 6 =
        /// 64.
        /// </summary>
        private void CheckTilesBelow(PhysicsEntity entity, Level level, ref Rectangle bounds, int leftTile, int rightTile, ref int bottomTile) {
            Rectangle lastTile = Rectangle.Empty;
            int colTile = -1;
            Entity col = null;
            if(Math.Abs(entity.Velocity.X) > Global.maxVelocityX) {
                if(Math.Abs(entity.PreviousBottom - entity.HitboxWorld().Bottom) <= 2.0f) {
                    Entity tileLeft = level.getTile(leftTile, bottomTile);
                    Entity tileLeftBelow = level.getTile(leftTile + 1, bottomTile);
                    Entity tileRight = level.getTile(rightTile, bottomTile);
                    if(tileLeft != null && tileRight != null && tileLeft.CollisionType == CollisionType.Impassable) {
                        if(tileLeftBelow == null || tileLeftBelow.CollisionType == CollisionType.None) {
                            if(tileRight.CollisionType == CollisionType.Impassable) {
                                bottomTile = bottomTile - 1;
                                entity.Position = new Vector2(entity.Position.X, entity.Position.Y - entity.Position.Y % Global.TileSizeY);
                                return;
                            }
                        }
                    }
                }
            }
            Entity mostLeftTile = null;
            for(int i = leftTile; i <= rightTile; i++) {
                Entity tile = level.getTile(i, bottomTile);
                if(tile == null || !tile.Active) {
                    continue;
                }
                if(tile.CollisionType == CollisionType.None) {
                    continue;
                }
                // Tiles join the run only when they are in the column right after the run's last
                // tile. lastTile grows in width, starting from the first solid tile found.
                if(lastTile == Rectangle.Empty) {
                    colTile = i;
                    lastTile = tile.HitboxWorld();
                } else if(colTile == i - 1) {
                    colTile = i;
                    lastTile = new Rectangle(lastTile.X, lastTile.Y, lastTile.Width + tile.HitboxWorld().Width, lastTile.Height);
                }

                if(i == leftTile + 1) {
                    col = level.getTile(i, bottomTile);
                }
            }
            // A single tile never triggers this. A wider run with a vertical overlap no deeper
            // than the horizontal one moves Position along Y and lowers bottomTile by one.
            if(lastTile.Width > Global.TileSizeX) {
                Vector2 depth = RectangleExtensions.GetIntersectionDepth(bounds, lastTile);
                if(depth != Vector2.Zero) {
                    float absDepthX = Math.Abs(depth.X);
                    float absDepthY = Math.Abs(depth.Y);
                    if(absDepthY <= absDepthX) {
                        entity.Position = new Vector2(entity.Position.X, entity.Position.Y + depth.Y);
                        bounds = entity.HitboxWorld();
                        bottomTile = bottomTile - 1;
                        if(mostLeftTile != null) {
                            handleHitCallbacks(entity, mostLeftTile, absDepthX, absDepthY);
                        } else {
                            handleHitCallbacks(entity, col, absDepthX, absDepthY);
                        }
                    }
                }
            }
        }
    }
}
