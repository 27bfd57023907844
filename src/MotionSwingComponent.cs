/*
 * Builds and draws a fading trail behind an object's moving hit points. readCollisionPoints takes
 * local 2D points from model bones named HIT0, HIT1 and so on. Each updateCollisionPoints call
 * fades old trail vertices, moves the points into world space with the owner's transform and
 * position, and, while the owner is damaging, appends a textured quad joining the last and current
 * positions of the first two points. fixPreviousUpdate shifts the quads of several update steps
 * along the owner's movement, and draw hands the vertex list to RenderTools. loadContent must run
 * before drawing, since the texture is static.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using System;
using System.Collections.Generic;
using System.Linq;

namespace Snakes
{
    public class MotionSwingComponent
    {
        private DrawableObject owner;
        /// <summary>
        /// Local 2D hit points read from the model; updateCollisionPoints turns them into world
        /// positions each step.
        /// </summary>
        private List<Vector2> collisionPoints = new List<Vector2>();

        /// <summary>
        /// Trail triangles, six vertices per quad, oldest first; updateAlpha trims faded ones from
        /// the front.
        /// </summary>
        protected List<VertexPositionColorTexture> swingVertices = new List<VertexPositionColorTexture>();

        /// <summary>
        /// Both position arrays hold 64 entries, so the model may supply at most that many hit
        /// points. A zero first entry in the previous array means there is no prior position, which
        /// suppresses the next quad.
        /// </summary>
        private Vector2[] previousCollisionPointsPositions = new Vector2[64];
        private Vector2[] collisionPointsPositions = new Vector2[64];
        /// <summary>
        /// Scratch array passed to the renderer, grown in draw and kept between frames.
        /// </summary>
        private VertexPositionColorTexture[] verticesArray = new VertexPositionColorTexture[1];

        private Vector2 previousPosition;

        static Texture2D swingTexture;

        bool isOwnerDamaging;
        float swingRemoveTime;
        int baseAlpha = 255;

        public MotionSwingComponent(DrawableObject owner)
        {
            this.owner = owner;
            SwingRemoveTime = 0.25f;
            swingVertices.Capacity = 512;
        }

        /// <summary>
        /// Resets the trail and all positions so the component can be reused; the zeroed previous
        /// positions keep the first update after it from adding a quad.
        /// </summary>
        public void construct()
        {
            isOwnerDamaging = false;

            swingVertices.Clear();

            for (int i = 0; i < previousCollisionPointsPositions.Length; i++)
            {
                previousCollisionPointsPositions[i] = Vector2.Zero;
            }

            for (int i = 0; i < collisionPointsPositions.Length; i++)
            {
                collisionPointsPositions[i] = Vector2.Zero;
            }

            previousPosition = Vector2.Zero;
        }

        public int BaseAlpha
        {
            get { return baseAlpha; }
            set { baseAlpha = value; }
        }

        public void destroy()
        {
        }

        public List<Vector2> CollisionPoints
        {
            get
            {
                return collisionPoints;
            }
            set
            {
                collisionPoints = value;
            }
        }

        /// <summary>
        /// Collects the translation X and Y of bones HIT0, HIT1, ... in order, stopping at the
        /// first missing index; a model with no HIT0 leaves the list empty, and
        /// updateCollisionPoints then does nothing.
        /// </summary>
        public void readCollisionPoints(Model model)
        {
            collisionPoints.Clear();

            Matrix[] bt = new Matrix[model.Bones.Count];
            model.CopyBoneTransformsTo(bt);

            ModelBone mb; int index = 0;

            while (model.Bones.TryGetValue("HIT" + index, out mb))
            {
                collisionPoints.Add(new Vector2(
                    bt[model.Bones["HIT" + index].Index].M41,
                    bt[model.Bones["HIT" + index].Index].M42));

                index += 1;
            }

            // new smooth collision points.
            previousCollisionPointsPositions[0] = Vector2.Zero;
        }

        /// <summary>
        /// Moves the last updateSteps quads back along the owner's displacement since
        /// previousPosition, and needs at least updateSteps*6 vertices. Example with updateSteps 2
        /// and displacement (4,0): the newest quad keeps its current-side vertices and shifts its
        /// previous-side ones by (-2,0); the older quad shifts its current side by (-2,0) and keeps
        /// its previous side, so the two quads still meet.
        /// </summary>
        public void fixPreviousUpdate(int updateSteps)
        {
            int verticesPerSwingPortion = 6;
            int firstMovingVertex = swingVertices.Count - updateSteps * verticesPerSwingPortion;

            if (previousPosition != Vector2.Zero)
            {
                for (int step = 0; step < updateSteps; step++)
                {
                    for (int vertexIndexInPortion = 0; vertexIndexInPortion < verticesPerSwingPortion; vertexIndexInPortion++)
                    {
                        // Vertices 0, 1 and 3 sit at the previous hit positions (tick 1), vertices
                        // 2, 4 and 5 at the current ones (tick 0), matching the order in
                        // updateCollisionPoints.
                        int vertexIndexTick = 1;

                        switch (vertexIndexInPortion)
                        {
                            case 2:
                            case 4:
                            case 5:
                                vertexIndexTick = 0;
                                break;
                        }

                        Vector3 difference = (owner.Position - previousPosition).toVector3();

                        // Step 0 is the newest quad at the end of the list; the last step reaches
                        // the oldest moving quad.
                        int vertexIndex = firstMovingVertex + (updateSteps - 1 - step) * verticesPerSwingPortion + vertexIndexInPortion;

                        VertexPositionColorTexture vertex = swingVertices[vertexIndex];
                        int adjustmentForProperSmoothing = step + (vertexIndexTick == 1 ? 1 : 0);
                        vertex.Position += -difference * ((float)adjustmentForProperSmoothing / updateSteps);
                        // An offset of the full displacement is never written, which leaves the
                        // oldest quad's previous side where it was.
                        if (adjustmentForProperSmoothing < updateSteps)
                            swingVertices[vertexIndex] = vertex;
                    }
                }
            }
        }

        public Vector2 PreviousPosition
        {
            get
            {
                return previousPosition;
            }
            set
            {
                previousPosition = value;
            }
        }

        public static void loadContent()
        {
            swingTexture = SnakesGame.Get.Content.Load<Texture2D>("Models/Weapons/melee_swing");
        }

        public Vector2[] PreviousCollisionPointsPositions
        {
            get { return previousCollisionPointsPositions; }
            set { previousCollisionPointsPositions = value; }
        }

        public Vector2[] CollisionPointsPositions
        {
            get { return collisionPointsPositions; }
            set { collisionPointsPositions = value; }
        }

        public bool IsOwnerDamaging
        {
            get { return isOwnerDamaging; }
            set { isOwnerDamaging = value; }
        }

        public float SwingRemoveTime
        {
            get { return swingRemoveTime; }
            set { swingRemoveTime = value; }
        }

        /// <summary>
        /// Lowers every vertex's alpha by 255/swingRemoveTime per second, floored at zero; with
        /// 0.25 s and a 1/60 s step that is 17 per call, so a vertex at 255 vanishes after 15
        /// calls.
        /// </summary>
        public void updateAlpha(float time)
        {
            for (int i = 0; i < swingVertices.Count; i++)
            {
                VertexPositionColorTexture vertex = swingVertices[i];
                vertex.Color.A = (byte)Math.Max(0f, vertex.Color.A - 255f / swingRemoveTime * time);
                swingVertices[i] = vertex;
            }

            // Drops the leading run of fully transparent vertices. Vertices of one quad start with
            // equal alpha and fade identically, so whole quads go together; if every vertex is
            // transparent the list is cleared.
            for (int i = 0; i < swingVertices.Count; i++)
            {
                Color currentFadeColor = swingVertices[i].Color;
                if (currentFadeColor.A != 0)
                {
                    swingVertices.RemoveRange(0, i);
                    break;
                }
                else
                {
                    if (i == swingVertices.Count - 1)
                    {
                        swingVertices.Clear();
                        break;
                    }
                }
            }
        }

        public void updateCollisionPoints(float time)
        {
            if (collisionPoints.Count == 0)
                return;

            // Fading runs first, so a quad added in this call keeps its full base alpha until the
            // next call.
            updateAlpha(time);

            // The current positions become the previous ones before being recomputed.
            collisionPointsPositions.CopyTo(previousCollisionPointsPositions, 0);

            collisionPoints.CopyTo(collisionPointsPositions, 0);
            for (int i = 0; i < collisionPoints.Count; i++)
            {
                // Each local point goes through the owner's transform and is then offset by the
                // owner's position.
                collisionPointsPositions[i] = owner.Position +
                    Vector2.Transform(collisionPointsPositions[i], owner.Transform);
            }

            // A zero first previous point marks the first update after construct or
            // readCollisionPoints, when there is nothing to join. Only points 0 and 1 shape the
            // quad.
            if (IsOwnerDamaging && previousCollisionPointsPositions != null && previousCollisionPointsPositions[0] != Vector2.Zero)
            {
                VertexPositionColorTexture vertex = new VertexPositionColorTexture();
                // New vertices start at baseAlpha and fade from there in updateAlpha.
                vertex.Color = new Color(Color.White, (byte)baseAlpha);

                vertex.Position = previousCollisionPointsPositions[0].toVector3();
                // U runs from 0 at the previous positions to 1 at the current ones, V from 0 at
                // point 0 to 1 at point 1; the triangles (prev0, prev1, cur1) and (prev0, cur1,
                // cur0) cover the quad.
                vertex.TextureCoordinate = new Vector2(0, 0);
                swingVertices.Add(vertex);

                vertex.Position = previousCollisionPointsPositions[1].toVector3();
                vertex.TextureCoordinate = new Vector2(0, 1);
                swingVertices.Add(vertex);

                vertex.Position = collisionPointsPositions[1].toVector3();
                vertex.TextureCoordinate = new Vector2(1, 1);
                swingVertices.Add(vertex);

                vertex.Position = previousCollisionPointsPositions[0].toVector3();
                vertex.TextureCoordinate = new Vector2(0, 0);
                swingVertices.Add(vertex);

                vertex.Position = collisionPointsPositions[1].toVector3();
                vertex.TextureCoordinate = new Vector2(1, 1);
                swingVertices.Add(vertex);

                vertex.Position = collisionPointsPositions[0].toVector3();
                vertex.TextureCoordinate = new Vector2(1, 0);
                swingVertices.Add(vertex);
            }
        }

        public bool hasFadedAway()
        {
            return swingVertices.Count == 0;
        }
        
        public void draw(DrawParameters drawParameters)
        {
            // At least one full quad is needed before anything is drawn.
            if (swingVertices.Count < 6)
                return;

            if (verticesArray.Length < swingVertices.Count)
                verticesArray = new VertexPositionColorTexture[swingVertices.Count*2];

            swingVertices.CopyTo(verticesArray);

            // Culling is off so the quads show whichever way the swing winds them; the change
            // stays in this copy of the parameters.
            drawParameters.cullMode = CullMode.None;

            RenderTools.drawTexturedMesh(
                drawParameters,
                verticesArray,
                swingVertices.Count,
                swingTexture);
        }
    }
}
