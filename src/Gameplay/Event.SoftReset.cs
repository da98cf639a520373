/*
 * Returns an Event to a default state when it is soft-reset. The base class is reset first, and
 * then each of the Event's own fields is overwritten. References are set to null and counters to
 * zero. Flags are mostly set to false, positions to zero, and scale and acceleration to one.
 */
using System;
using Microsoft.Xna.Framework;
using CurseOfTheCrescentIsleDX.Common;
using CurseOfTheCrescentIsleDX.Physics;
using CurseOfTheCrescentIsleDX.Collision;
using CurseOfTheCrescentIsleDX.Gameplay.Effects;

namespace CurseOfTheCrescentIsleDX.Gameplay
{
    public partial class Event : PhysicsEntity, Resettable, IComparable
    {
        public override void SoftReset()
        {
            // Runs the base reset first, so the Event fields set below are applied after it.
            base.SoftReset();
            warpLocation = null;
            startTile = false;
            endTile = false;
            wontDropInPits = false;
            homePosition = Vector2.Zero;
            lastPosition = Vector2.Zero;
            cantMove = false;
            okayToShake = false;
            enemyState = EnemyState.Normal;
            OriginalAcceleration = Vector2.One;
            // Grab state goes through SwitchPickupGrabState rather than a plain assignment. The
            // next two lines then set both history fields to the same value, so all three end
            // equal.
            SwitchPickupGrabState(PickupGrabState.NotGrabbedPickedUpThrownRebouding);
            previousPickupGrabState = PickupGrabState.NotGrabbedPickedUpThrownRebouding;
            seriouslyLastPickupGrabState = PickupGrabState.NotGrabbedPickedUpThrownRebouding;
            targetScale = Vector2.One;
            spawnVelocity = 0;
            onScreen = false;
            pickupAble = false;
            dialogue = "";
            aimTarget = null;
            upLerp = 0f;
            // Facing flags are reset to opposite values: movingRight is set to true and
            // lastDirectionIsRight to false.
            movingRight = true;
            lastDirectionIsRight = false;
            UpdateVelocityRef = Vector2.Zero;
            hitCount = 0;
            cloudInt = 0f;
            lastPickupThrower = null;
            // Unlike the other flags, okayToSquish is reset to true.
            okayToSquish = true;
            squishing = false;
            collidesWithEnemies = false;
            collidesWithLevel = false;
            shotEnemy = null;
            readyForRespawn = false;
        }
    }
}
