/*
 * Short-lived light whose power fades linearly from 1 to 0 over duration and which is removed once
 * lifeTime reaches duration; e.g. duration 0.5 with 0.25 s elapsed gives power 0.5. A one-frame
 * light instead holds oneFrameValue and is removed after two updates.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Snakes
{
    public struct PointLight
    {
        public Vector3 color;
        public Vector3 position;

        public float duration;
        public float range;
        public float power;
        private float lifeTime;

        public bool isOneFrame;
        public float oneFrameValue;
        private int numUpdates;

        public void update(float time)
        {
            numUpdates++;

            lifeTime += time;
            power = Math.Max(0, 1f - lifeTime / duration);

            if (isOneFrame)
            {
                power = oneFrameValue;
            }
        }

        public bool MarkedForRemove
        {
            get
            {
                return isOneFrame ? numUpdates >= 2: lifeTime >= duration;
            }
        }
    }
}
