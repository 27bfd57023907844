/*
 * Drives one computer-controlled player by turning the game state into Controller inputs each
 * frame. update is the entry point. It refreshes the nav node the player stands on and records the
 * opponent's position into a delay buffer. It then calls fight when the opponent is visible and
 * within weapon range, or otherwise goTo to walk and swing along a nav-map path toward it. fight
 * aims at the oldest buffered opponent position rather than the live one, which gives the bot a
 * reaction lag. goTo reads myPositionNode, which only update sets, so update must run before goTo.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Snakes
{
    class AIBrain         
    {
        /// <summary>
        /// The player this brain steers; distances, aim and nav lookups are all measured from it.
        /// </summary>
        private Player player;

        /**
         * Opponents are only updated when used, because they are not necessarily fix.
         */
        public Player Opponent
        {
            // When no opponent was set, this is recomputed on every read: it picks the living
            // player nearest by squared distance, skipping this player and, in SurvivalMode, any
            // AI-controlled player. It returns null if no player qualifies, and update then does
            // nothing for the opponent.
            get
            {
                //if opponent was set manually, it gets this opponent
                if (this.opponent != null)
                {
                    return this.opponent;
                }
                //else just look for any other player
                else
                {
                    float closest = float.PositiveInfinity;
                    Player closestPlayer = null;
                    foreach (Player p in Level.Get.Players)
                    {
                        if (p != player && !p.IsDead)
                        {
                            if ((p.Position - player.Position).LengthSquared() < closest)
                            {
                                //in survival ignore other bots
                                if (!(SnakesGame.Get.CurrentMode is SurvivalMode && p.Controller is AIController))
                                {
                                    closestPlayer = p;
                                    closest = (p.Position - player.Position).LengthSquared();
                                }
                            }
                        }
                    }
                    return closestPlayer;
                }
            }
            set
            {
                opponent = value;
            }
        }

        /// <summary>
        /// Opponent fixed through the constructor or the setter; null makes the getter search on
        /// each read.
        /// </summary>
        private Player opponent;
        private Controller controller;

        private const int maxPreviousPositions = 50;
        /// <summary>
        /// Delay buffer of opponent positions, oldest at index 0; fight aims at index 0.
        /// </summary>
        private Vector2[] previousOpponentPositions = new Vector2[maxPreviousPositions];
        public AIParameters parameters;

        /// <summary>
        /// Nav node closest to the player this update and the one from the previous update; goTo
        /// compares them to tell whether the player has moved on while the rope is hooked.
        /// </summary>
        AILevelMap.NavNode myPositionNode = null;
        AILevelMap.NavNode myPreviousPositionNode = null;
        /// <summary>
        /// Time accumulated while the rope is hooked; goTo resets it to 0 whenever it launches the
        /// rope.
        /// </summary>
        float ropeHookedTime = 0.0f;

        //number of saved opponent positions, to achieve artficial delay
        int rememberedPreviousOponnentPositions = 0; 

        /// <summary>
        /// Registers itself as the controller's brain. Passing a null opponent leaves the choice to
        /// the Opponent getter.
        /// </summary>
        public AIBrain(AIController controller, Player player, Player opponent)
        {
            this.controller = controller;
            this.opponent = opponent;
            this.player = player;
            controller.Brain = this;
            parameters = new AIParameters(0);
        }

        protected AILevelMap AILevelMap
        {
            get
            {
                return SnakesGame.Get.Level.AiLevelMap;
            }
        }

        /**
         * Applies the artificial intelligence to make the player go to the specified target position
         */
        public void goTo(Vector2 target)
        {
            

            // The path runs from the node found in update to the node nearest the target. path[1]
            // is the next waypoint; with one node or none, the player heads straight for the
            // target.
            AILevelMap.NavNode targetNode = AILevelMap.findClosestNavNode(target);
            List<AILevelMap.NavNode> path = AILevelMap.findPath(myPositionNode, targetNode);
          
            
            Vector2 delta = Vector2.Zero;
            if (path.Count > 1)
            {
                delta= path[1].position - player.Position;
            }
            else
            {
                delta = target - player.Position;
            }

            // A waypoint whose Y exceeds the player's by more than UseRopeOverHeight is approached
            // with the rope.
            if (delta.Y > parameters.UseRopeOverHeight)
            {
                // && binds tighter than ||. A new rope is allowed when none is launched, or once
                // the current one has been hooked longer than UseRopeMinTime and either longer
                // than UseRopeMaxTime or the player has reached a different nav node.
                if (!player.Rope.IsLaunched || 
                    (ropeHookedTime > parameters.UseRopeMaxTime || myPositionNode != myPreviousPositionNode) 
                    && ropeHookedTime > parameters.UseRopeMinTime)
                {
                    float angle = CommonTools.angleFrom(delta);
                    // The rope only fires once the current shoot angle is within 0.05 rad of the
                    // direction to the waypoint; until then the aim is turned toward it through
                    // TargetVector.
                    if (Math.Abs(angle - player.getShootAngle()) < 0.05f)
                    {
                        controller.Move = Math.Sign(delta.X);
                        controller.LaunchRope = true;
                        ropeHookedTime = 0;
                    }
                    else
                    {
                        controller.TargetVector = delta.normalizedCopy();
                    }
                }
            }
            else
            {
                // With a rope launched and the waypoint at a lower Y, the brain requests a jump.
                if (player.Rope.IsLaunched && delta.Y < 0)
                {
                    controller.Jump = 1;
                }
            }
            // When the rope was launched, Move was already set alongside it; otherwise the player
            // walks in the horizontal direction of the waypoint.
            if (!controller.LaunchRope)
            {
                controller.Move = Math.Sign(delta.X);
            }
        }


        /**
         * determines if the player has line of sight on the opponent
         * */
        private bool canSeeOpponent()
        {
            if (Opponent == null)
            {
                return false;
            }
            else
            {
                bool blocked;
                // Sweeps a point from the player to the opponent against the level colliders; any
                // hit sets blocked.
                Polygon.movingPointCollision(SnakesGame.Get.Level.Colliders, player.Position, Opponent.Position, out blocked);
                return !blocked;
            }
        }

        /**
         * Applies the artificial intelligence to make the player fight (shoot, aim)
         */
        private void fight()
        {
            
            // Aims at the delayed position, so a moving opponent is targeted where it was
            // OpponentPositionDelay - 1 updates earlier, which is 19 updates with the default of
            // 20.
            Vector2 delta = previousOpponentPositions[0] - player.Position;
            float angle = CommonTools.angleFrom(delta);
            // Fires only when the aim is within 0.15 rad of that position and the position lies
            // within the weapon's effective range.
            if (Math.Abs(angle - player.getShootAngle()) < 0.15f && delta.Length()<=player.getCurrentWeapon().EffectiveRange)
            {
                controller.Shoot = true;
            }
            // Skipped for a zero delta, which has no direction to normalize.
            if (delta != Vector2.Zero)
                controller.TargetVector = delta.normalizedCopy();
            // Moving toward the target turns a player that faces away from it.
            if (player.FacingDirection == Player.MoveDirection.Left && delta.X > 0)
                controller.Move = 1;
            if (player.FacingDirection == Player.MoveDirection.Right && delta.X < 0)
                controller.Move = -1;            
            // Random jump with probability JumpFrequency per call, 2% by default.
            if (SnakesGame.Random.randomFloat() < parameters.JumpFrequency)
                controller.Jump = 1;          
        }

        public void update(float time)
        {

            if (player.IsDead)
                return;

            Profiler.start("AIBrain.update()");

            if (player.Rope.IsHooked)
            {
                ropeHookedTime += time;
            }

            // Shifts the nav node history. On the first update both fields refer to the same node,
            // so goTo does not see a change.
            myPreviousPositionNode = myPositionNode;
            myPositionNode = AILevelMap.findClosestNavNode(player.Position);
            if (myPreviousPositionNode == null)
            {
                myPreviousPositionNode = myPositionNode;
            }

            // About one update in 200 requests a weapon switch; in DemoMode it always steps
            // forward.
            if (SnakesGame.Random.randomFloat() < 0.005f)
            {
                controller.ChangeWeapon = SnakesGame.Get.CurrentMode is DemoMode ? 1 : Math.Sign(SnakesGame.Random.randomHalfFloat() + 0.2f);
            }
            if (Opponent != null)
            {
                System.Diagnostics.Trace.Assert(rememberedPreviousOponnentPositions < maxPreviousPositions - 1);

                //remember one more position and check the wanted number of previous positions
                previousOpponentPositions[rememberedPreviousOponnentPositions++] = Opponent.Position;
                // On the first update, or after the delay grows, the buffer is filled by repeating
                // the current position. For example, with a delay of 20 the first update fills
                // slots 0 to 19 with it.
                while (rememberedPreviousOponnentPositions < parameters.OpponentPositionDelay)
                {
                    previousOpponentPositions[rememberedPreviousOponnentPositions++] = Opponent.Position;
                }
                // Drops the oldest entries until exactly OpponentPositionDelay remain. The newest
                // position then sits at index Delay - 1 and index 0 holds the oldest.
                while (rememberedPreviousOponnentPositions > parameters.OpponentPositionDelay)
                {
                    for (int i = 0; i < rememberedPreviousOponnentPositions; i++)
                        previousOpponentPositions[i] = previousOpponentPositions[i + 1];
                    rememberedPreviousOponnentPositions--;
                }
                                
                // The range check uses the opponent's live position, while fight aims at the
                // delayed one.
                if (canSeeOpponent() && (Opponent.Position-player.Position).Length() <= player.getCurrentWeapon().EffectiveRange)
                {
                    fight();
                }
                else
                {
                    goTo(Opponent.Position);
                }
                
            }
            Profiler.end();
        }

        /// <summary>
        /// Tuning values for the brain. The constructor's int argument is never read; it only lets
        /// the struct have a constructor that sets the defaults.
        /// </summary>
        public struct AIParameters
        {
            /** above how many units height difference should the player use its rope?*/
            public float UseRopeOverHeight;
            public float UseRopeMinTime;
            public float UseRopeMaxTime;
            public float JumpFrequency;
            public int OpponentPositionDelay;
            public AIParameters(int zero)
            {
                UseRopeOverHeight = 1.5f;
                UseRopeMinTime = 0.3f;
                UseRopeMaxTime = 1.0f;
                OpponentPositionDelay = 20;
                JumpFrequency = 0.02f;
            }
        }

    }


}
