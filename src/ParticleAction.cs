/*
 * Spawns an explosion as a burst of ten particles: eight explosion flashes and two smoke puffs.
 * Instances are reused from per-type pools once the particle system has marked them for removal.
 * Each pool only grows as new particles are needed, and clear empties both pools, after which the
 * next burst allocates fresh particles.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Snakes
{
    public class ParticleAction
    {
        private static List<ExplosionParticle> explosionParticlesList = new List<ExplosionParticle>();
        private static List<SmokeParticle> smokeParticlesList = new List<SmokeParticle>();
        
        public static void createExplosion(Vector2 position, float size)
        {
            int nb = 10;
            for (int i = 0; i < nb; i++)
            {
                Particle particle = null;
                // nb - nb / 5 is 10 - 2 = 8, so indices 0 to 7 become explosion particles and 8
                // and 9 become smoke.
                if (i < nb - nb / 5)
                {
                    // A pooled particle is reused only once MarkedForRemove is set; construct
                    // resets its size and blend times before the values below are assigned.
                    foreach (ExplosionParticle p in explosionParticlesList)
                        if (p.MarkedForRemove)
                        {
                            particle = p;
                            p.construct();
                            break;
                        }
                    if (particle == null)
                    {
                        particle = new ExplosionParticle();
                        explosionParticlesList.Add((ExplosionParticle)particle);
                    }

                    particle.BaseSize = size;
                    Level.Get.ParticleManager.addParticleInstance("explosion", particle);
                }
                else
                {
                    foreach (SmokeParticle p in smokeParticlesList)
                        if (p.MarkedForRemove)
                        {
                            particle = p;
                            p.construct();
                            break;
                        }
                    if (particle == null)
                    {
                        particle = new SmokeParticle();
                        smokeParticlesList.Add((SmokeParticle)particle);
                    }

                    // Smoke is scaled to twenty times the explosion size and fades over longer
                    // blend times than the flash.
                    particle.BaseSize = 20*size;
                    particle.BlendOneTime = 1f;
                    particle.BlendZeroTime = 3.5f;
                    Level.Get.ParticleManager.addParticleInstance("rocket_smoke", particle);
                }


                particle.BlendZeroTime += 0.3f * SnakesGame.Random.randomFloat();
                particle.Position = (position + 0.25f * (SnakesGame.Random.randomVector2() - new Vector2(0.5f, 0.5f))).toVector3();
                SnakesGame.Random.NextDouble();

                // The velocity points from the explosion centre to the jittered spawn point,
                // scaled by a random factor times 5, so particles fly outward and those spawned
                // further off move faster.
                var movement = SnakesGame.Random.randomFloat()*5f*(particle.Position.toVector2() - position);
                particle.MovementVector = movement.toVector3();
            }
        }

        public static void clear()
        {
            explosionParticlesList.Clear();
            smokeParticlesList.Clear();
        }
    }
}
