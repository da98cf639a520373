/*
 * When two events collide, each is replaced by a dying doppelganger copy at its own position, with
 * its facing and current animation. Both copies are pushed in the same direction, and the two
 * originals are removed from the level.
 */
using System;
using Microsoft.Xna.Framework;
using CurseOfTheCrescentIsleDX.Common;
using CurseOfTheCrescentIsleDX.Physics;

namespace CurseOfTheCrescentIsleDX.Gameplay {

    public partial class Event : PhysicsEntity, Resettable, IComparable {

        void handleMario2StyleCollision( Event p ) {
            float resultPushVelo;
            // Uses whichever X velocity has the larger magnitude. On a tie, this event's velocity
            // is used, so p at -3 and this at 2 gives -3.
            if (Math.Abs(p.velocity.X) > Math.Abs(this.velocity.X)) {
                resultPushVelo = p.velocity.X;
            }
            else {
                resultPushVelo = this.velocity.X;
            }

            Event entity = Level.spawnEvent(this.position, EntityType.DYING_DOPPELGANGER, spriteEffects);
            entity.SwitchAnimation(CurrentAnimation.Name);
            // A push of 0.5 gives 50 here and 100 for the other copy. Products outside -128..127
            // are held at the nearest end of the sbyte range, so the direction is kept.
            entity.spawnVelocity = ((sbyte)MathHelper.Clamp(resultPushVelo * 100f, sbyte.MinValue, sbyte.MaxValue));
            entity.RotateAmount = MathHelper.ToRadians( 20 );

            Event entity2 = Level.spawnEvent(p.position, EntityType.DYING_DOPPELGANGER, p.spriteEffects);
            entity2.SwitchAnimation(p.CurrentAnimation.Name);
            // Both copies share the sign of the push. A push of -3 gives -300 and -600, and both
            // clamp to -128.
            entity2.spawnVelocity = ((sbyte)MathHelper.Clamp(resultPushVelo * 200f, sbyte.MinValue, sbyte.MaxValue));
            entity2.RotateAmount = MathHelper.ToRadians( 20 );

            if (this.pickupGrabState == PickupGrabState.Thrown || this.previousPickupGrabState == PickupGrabState.Thrown) {
                // Next excludes its upper bound, so the forced-jump timer lasts 100 to 299
                // milliseconds.
                Timers[(int)TimerNameType.FORCED_JUMP_TIMER_NAME].MaxMilliseconds = (ushort)Level.rand.Next(100, 300);
                resetTimer(Common.TimerNameType.FORCED_JUMP_TIMER_NAME);
                this.forceJump = true;
                origin = new Vector2(8f, 8f);
                RotateAmount = -0.1F;
            }
            // Both originals are removed only after their positions, facing and animations have
            // been copied.
            Level.removeEvent(p);
            Level.removeEvent(this);
        }
    }
}
