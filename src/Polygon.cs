/*
 * Represents a 2D polygon whose points are stored relative to Position, with a local bounding box
 * in Min and Max and a world-space copy cached by computeBoundingRect. An outline can be read from
 * a model mesh and centred on its box. Two polygons are tested with a separating-axis check that
 * returns a push vector, and lists are tested pairwise behind a box prefilter. A moving point is
 * swept against polygon edges to find the nearest hit. Static scratch lists are shared, so the
 * list that polygonListsCollision returns is overwritten by the next call.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Linq;

namespace Snakes
{
    public class Polygon
    {
        private Vector2[] points;
        public Vector2[] Points
        {
            get { return points; }
            set { points = value; }
        }

        private Vector2 position = new Vector2(0, 0);
        public Vector2 Position
        {
            get { return position; }
            set { position = value; }
        }

        public int numPoints
        {
            get { return points.Length; }
            // Setting a count replaces the array with a new one of zero vectors, discarding the
            // current points.
            set { points = new Vector2[value]; }
        }

        public Vector2 getPoint(int point)
        {
            // Index numPoints wraps to the first point so that the last edge closes the outline:
            // with four points, getPoint(4) returns points[0] and getPoint(5) throws. A negative
            // index passes the check, and the array access then throws.
            if (point < numPoints)
                return points[point];
            else if (point == points.Length)
                return points[0];
            else throw new Exception("invalid point index:" + point);
        }

        public void setPoint(int point, Vector2 value)
        {
            if (point < numPoints)
                points[point] = value;
            else throw new Exception("invalid point index:" + point);
        }

        public Vector2 getEdgeDirection(int edge)
        {
            // Edge e runs from point e to point e + 1, and the last edge wraps to point 0.
            return getPoint(edge + 1) - getPoint(edge);
        }

        private Vector2 max;
        public Vector2 Max
        {
            get { return max; }
            set { max = value; }
        }

        private Vector2 min;
        public Vector2 Min
        {
            get { return min; }
            set { min = value; }
        }

        public void readFromModelMesh(ModelMesh mesh)
        {
            // The buffer is read as raw floats, and each vertex is taken as six floats with x and
            // y first; a 96-byte buffer gives 24 floats and therefore 4 vertices.
            float[] vertices = new float[mesh.VertexBuffer.SizeInBytes / 4];
            mesh.VertexBuffer.GetData<float>(vertices);

            System.Diagnostics.Trace.Assert(mesh.IndexBuffer.IndexElementSize == IndexElementSize.SixteenBits);
            short[] indices = new short[mesh.IndexBuffer.SizeInBytes / 2];
            mesh.IndexBuffer.GetData<short>(indices);

            // The dictionary keys remove repeated positions, compared by exact float equality.
            Dictionary<Vector2, object> uniquePoints = new Dictionary<Vector2, object>();
            for (int i = 0; i < vertices.Length / 6; i++)
            {
                Vector2 v = new Vector2(vertices[i * 6 + 0], vertices[i * 6 + 1]);
                if (!uniquePoints.ContainsKey(v))
                    uniquePoints.Add(v, null);
            }


            List<Vector2> points = new List<Vector2>(uniquePoints.Keys.ToArray());

            // An empty vertex buffer leaves the list empty, and points[0] throws.
            var minVal = points[0];
            var maxVal = points[0];

            foreach (var p in points)
            {
                if (p.X < minVal.X) minVal.X = p.X;
                if (p.Y < minVal.Y) minVal.Y = p.Y;
                if (p.X > maxVal.X) maxVal.X = p.X;
                if (p.Y > maxVal.Y) maxVal.Y = p.Y;
            }

            var middle = (minVal + maxVal) / 2;

            // Sorts the points by the value angleFrom gives for their offset from the box centre,
            // so that consecutive points can serve as edges.
            points.Sort(
                delegate(Vector2 a, Vector2 b)
                {
                    var angleA = (a - middle).angleFrom();
                    var angleB = (b - middle).angleFrom();

                    int result = angleA < angleB ? -1 : 1;
                    return result;
                }
                );

            this.points = points.ToArray();
            computeMiddleAndBoundingRect();
        }

        public void computeBoundingRect()
        {
            // min and max stay in local point coordinates, while the abs fields add the current
            // position. The abs fields must be recomputed after Position changes, because the
            // prefilters in polygonListsCollision and movingPointCollision read them. An empty
            // point array throws here.
            min = points[0];
            max = points[0];
            for (int i = 1; i < points.Length; i++)
            {
                if (points[i].X < min.X) min.X = points[i].X;
                if (points[i].Y < min.Y) min.Y = points[i].Y;
                if (points[i].X > max.X) max.X = points[i].X;
                if (points[i].Y > max.Y) max.Y = points[i].Y;
            }

            absMinX = min.X + position.X;
            absMaxX = max.X + position.X;
            absMinY = min.Y + position.Y;
            absMaxY = max.Y + position.Y;
        }

        public void computeMiddleAndBoundingRect()
        {
            computeBoundingRect();
            Vector2 middle = (max + min) / 2f;

            // Moves the origin to the box centre. For points (2,2), (6,2) and (6,4) the middle is
            // (4,3), so Position becomes (4,3), the points become (-2,-1), (2,-1) and (2,1), Min
            // is (-2,-1) and Max is (2,1). Any earlier Position is replaced.
            position = middle;
            //center the points
            min -= middle;
            max -= middle;

            for (int i = 0; i < points.Length; i++)
                points[i] -= middle;
        }

        private float absMinX, absMaxX, absMinY, absMaxY;
        
        public static bool fastCollision(Polygon A, Polygon B)
        {
            
            // Builds the boxes from Position with Min and Max rather than from the cached abs
            // bounds, so no prior computeBoundingRect call is needed. Boxes that only touch count
            // as overlapping, because every test is strict.
            Vector2 aMin = A.position + A.min;
            Vector2 aMax = A.position + A.max;

            Vector2 bMin = B.position + B.min;
            Vector2 bMax = B.position + B.max;

            if (aMax.X < bMin.X || bMax.Y < aMin.Y || bMax.X < aMin.X || aMax.Y < bMin.Y)
                return false;
            
            return true;
        }

        private void getProjection(Vector2 perpendicular, out float start, out float end)
        {
            // The axis is not normalised, so start and end are scaled by its length; collision
            // divides that scale out later.
            start = end = Vector2.Dot(getPoint(0), perpendicular);
            for (int i = 1; i < numPoints; i++)
            {
                float projection = Vector2.Dot(getPoint(i), perpendicular);
                if (projection < start)
                    start = projection;
                else if (projection > end)
                    end = projection;
            }
        }

        /// <summary>
        /// Scratch lists shared by every collision call; each call clears them, so calls must not
        /// overlap.
        /// </summary>
        static List<Vector2> edgesPerpendiculars = new List<Vector2>();
        static List<float> depths = new List<float>();
        static List<Vector2> collisionResults = new List<Vector2>();

        private static bool intersect(Polygon A, Polygon B, Vector2 perpendicular,
            Vector2 offset, List<float> depths)
        {
            float startA, endA;
            A.getProjection(perpendicular, out startA, out endA);

            float startB, endB;
            B.getProjection(perpendicular, out startB, out endB);

            // Adding the offset moves A's projection into B's local frame, since each point set is
            // relative to its own Position.
            float dotWithOffset = Vector2.Dot(offset, perpendicular);
            startA += dotWithOffset;
            endA += dotWithOffset;

            // Both depths are zero or negative when the intervals overlap, and the larger one is
            // minus the overlap. A on [0,3] and B on [2,5] give depth1 = -5 and depth2 = -1, so -1
            // is stored. Touching intervals give 0 and still count.
            float depth1 = startA - endB;
            float depth2 = startB - endA;

            if (depth1 > 0 || depth2 > 0)
                return false;
            else
            {
                depths.Add(depth1 > depth2 ? depth1 : depth2);
                return true;
            }
        }

        public static Vector2 collision(Polygon A, Polygon B)
        {
            Vector2 offset = A.position - B.position;

            edgesPerpendiculars.Clear();
            depths.Clear();

            // The perpendicular of every edge of A, and then of B, is a candidate axis. A single
            // axis without overlap returns the zero vector, which callers treat as no collision.
            // Each axis adds exactly one depth, so both lists keep matching indices.
            for (int e = 0; e < A.numPoints; e++)
            {
                Vector2 edgeDirection = A.getEdgeDirection(e);
                Vector2 edgePerpendicular = new Vector2(-edgeDirection.Y, edgeDirection.X);
                edgesPerpendiculars.Add(edgePerpendicular);

                if (!intersect(A, B, edgePerpendicular, offset, depths))
                    return new Vector2(0);
            }

            for (int e = 0; e < B.numPoints; e++)
            {
                Vector2 edgeDirection = B.getEdgeDirection(e);
                Vector2 edgePerpendicular = new Vector2(-edgeDirection.Y, edgeDirection.X);
                edgesPerpendiculars.Add(edgePerpendicular);

                if (!intersect(A, B, edgePerpendicular, offset, depths))
                    return new Vector2(0);
            }


            float minDepth = 0;
            Vector2 MTV = new Vector2(0);
            for (int i = 0; i < edgesPerpendiculars.Count; i++)
            {
                Vector2 normal = new Vector2(edgesPerpendiculars[i].X, edgesPerpendiculars[i].Y);
                normal.Normalize();

                float length = edgesPerpendiculars[i].Length();
                // Dividing by the axis length turns the depth into world units. Because depths are
                // negative, the largest one is the smallest overlap; i == 0 seeds the choice.
                float depth = depths[i] / length;

                if (depth > minDepth || i == 0)
                {
                    minDepth = depth;
                    MTV = normal;
                }
            }
            // The normal is first turned to point from B towards A. Multiplying by the negative
            // minDepth then gives a vector as long as the smallest overlap, pointing from A
            // towards B.
            if (Vector2.Dot(MTV, offset) < 0)
                MTV = -MTV;
            return MTV * minDepth;
        }

        public static List<Vector2> polygonListsCollision(List<Polygon> listA, List<Polygon> listB)
        {
            // Only listA's boxes are refreshed here; listB is tested against its cached abs
            // bounds, so those must be current.
            collisionResults.Clear();

            foreach (var a in listA)
            {
                a.computeBoundingRect();
            }

            foreach (Polygon a in listA)
            {
                Vector2 aMin = a.position + a.min;
                Vector2 aMax = a.position + a.max;

                foreach (Polygon b in listB)
                {
                    Vector2 V;

                    // Pairs whose boxes are apart on x or y skip the separating-axis test. A zero
                    // result, including exact touching, is not added.
                    if ((aMax.X < b.absMinX) || (b.absMaxX < aMin.X))
                        V = Vector2.Zero;
                    else if ((b.absMaxY < aMin.Y) || (aMax.Y < b.absMinY))
                        V = Vector2.Zero;
                    else
                        V = Polygon.collision(a, b);

                    if (V != new Vector2(0))
                        collisionResults.Add(V);
                }
            }

            return collisionResults;
        }

        public static float orderTest(Vector2 p1, Vector2 p2, Vector2 p3)
        {
            // Cross product of the step from p1 to p2 and the step from p2 to p3. It is positive
            // when p3 lies left of the line in a y-up frame, negative when it lies right, and zero
            // when the points are collinear; p1 (0,0), p2 (1,0) and p3 (1,1) give 1.
            float result = (p2.X - p1.X) * (p3.Y - p2.Y) -
                           (p2.Y - p1.Y) * (p3.X - p2.X);
            return result;
        }

        public static Vector2 movingPointCollision(List<Polygon> polygonList,
            Vector2 startPos, Vector2 endPos, out bool didCollide)
        {
            Vector2 _;
            return movingPointCollision(polygonList, startPos, endPos,
                out didCollide, out _);
        }

        public static Vector2 movingPointCollision(List<Polygon> polygonList,
            Vector2 startPos, Vector2 endPos, out bool didCollide,
            out Vector2 collisionNormal)
        {
            return movingPointCollision(polygonList, startPos, endPos,
                out didCollide, out collisionNormal, 0, polygonList.Count - 1);
        }

        public static Vector2 movingPointCollision(GameObject gameObject,
            Vector2 startPos, Vector2 endPos, out bool didCollide,
            out Vector2 collisionNormal)
        {
            // narrowing list of bags to the likely candidates
            float minX = Math.Min(startPos.X, endPos.X);
            float maxX = Math.Max(startPos.X, endPos.X);
            var B = gameObject.polygonsBags;
            // Guesses a bag index by scaling minX against the bags' x span, kept inside the list,
            // then walks to the bag just before minX; bags must be sorted by x.
            int startIndex = (int)MathHelper.Clamp(gameObject.polygonsBags.Count *
                    (minX / (B.Last().x - B.First().x)), 0, B.Count - 1);
            // Walks forward past bags left of minX, then back until a bag at or left of minX is
            // reached. This lands on the last bag with x not above minX, or on 0.
            for (; startIndex < B.Count - 1 && B[startIndex].x < minX; startIndex++);
            for (; startIndex > 0 && B[startIndex].x > minX; startIndex--);
            // Mirrors the start search: it lands on the first bag with x not below maxX, or on the
            // last bag.
            int endIndex = (int)MathHelper.Clamp(gameObject.polygonsBags.Count * (maxX / (B.Last().x - B.First().x)), 0, B.Count - 1);
            for (; endIndex > 0 && B[endIndex].x > maxX; endIndex--);
            for (; endIndex < B.Count - 1 && B[endIndex].x < maxX; endIndex++);
            // Widening by one bag on each side pulls in neighbours whose polygons may reach into
            // the range, and the bounds check below skips the -1 or Count this can produce. With
            // bags at x = 0, 10, 20, 30 and 40 and a path from x 12 to 18, the walks stop at 1 and
            // 2, and bags 0 to 3 are searched.
            endIndex++;
            startIndex--;

            // collecting found polygons to one big list
            foundPolygons.Clear();
            for (int bagId = startIndex; bagId <= endIndex; bagId++)
                if (bagId >= 0 && bagId < gameObject.polygonsBags.Count)
                    for (int i = 0; i < gameObject.polygonsBags[bagId].polygons.Count; i++)
                        foundPolygons.Add(gameObject.polygonsBags[bagId].polygons[i]);

            // detecting collisions
            return movingPointCollision(foundPolygons, startPos, endPos,
                out didCollide, out collisionNormal, 0, foundPolygons.Count - 1);
        }

        public static Vector2 movingPointCollision(List<Polygon> polygonList,
            Vector2 startPos, Vector2 endPos, out bool didCollide,
            out Vector2 collisionNormal, int firstPolygon, int lastPolygon)
        {
            collisionNormal = Vector2.Zero;
            didCollide = false;
            // A zero-length move returns the start with didCollide false. Otherwise, when nothing
            // is hit, collision stays the full move and endPos is returned.
            if (startPos == endPos)
                return startPos;
            float minLength = Single.PositiveInfinity;
            Vector2 collision = endPos - startPos;

            float minX = Math.Min(startPos.X, endPos.X);
            float minY = Math.Min(startPos.Y, endPos.Y);
            float maxX = Math.Max(startPos.X, endPos.X);
            float maxY = Math.Max(startPos.Y, endPos.Y);

            for (int polyN = firstPolygon; polyN <= lastPolygon; polyN++)
            {
                // Only indices firstPolygon to lastPolygon are tested. The rectangle test reads
                // cached abs bounds, so computeBoundingRect must have run since Position last
                // changed.
                Polygon poly = polygonList[polyN];

                // collision only with objects within rectangle made of
                // start and end positions
                if (minX > poly.absMaxX) continue;
                if (maxX < poly.absMinX) continue;
                if (minY > poly.absMaxY) continue;
                if (maxY < poly.absMinY) continue;

                int numPoints = poly.numPoints;
                for (int i = 0; i < numPoints; i++)
                {
                    Vector2 pointA = poly.points[i] + poly.position;
                    Vector2 pointB = poly.points[i == numPoints - 1 ? 0 : i + 1] + poly.position;
                    
                    // the starting and ending positions must be on the different
                    // sides of the line from pointA to pointB
                    if (orderTest(startPos, endPos, pointA) * orderTest(startPos, endPos, pointB) < 0)
                    {
                        // the points from pointA to pointB must be on the different sides
                        // of the line from startPos to endPos
                        if (orderTest(pointA, pointB, startPos) * orderTest(pointA, pointB, endPos) < 0)
                        {
                            // calculating the position of collision as the intersection
                            // of two lines, relative to the start position
                            Vector2 reference = endPos - startPos;
                            Vector2 referenceA = pointA - startPos;
                            Vector2 referenceB = pointB - startPos;

                            // The move is the line through the origin with normal (-reference.Y,
                            // reference.X) and constant C = 0.
                            float referenceXNormalCW = -reference.Y;
                            float referenceYNormalCW = reference.X;
                            float C = 0;

                            float collisionEquationA;
                            float collisionEquationB;

                            // The edge line is written as B*x + A*y + Ceq = 0. A horizontal edge
                            // uses A = 1 and B = 0, which is y = referenceA.Y and avoids dividing
                            // by zero; any other edge uses B = 1 and A = -dx/dy.
                            if (referenceA.Y == referenceB.Y)
                            {
                                collisionEquationA = 1;
                                collisionEquationB = 0;
                            }
                            else
                            {
                                collisionEquationA = -(referenceA.X - referenceB.X)
                                    / (referenceA.Y - referenceB.Y);
                                collisionEquationB = 1;
                            }

                            float collisionEquationC = -collisionEquationB * referenceA.X
                                - collisionEquationA * referenceA.Y;

                            // Cramer's rule solves both line equations; the strict side tests
                            // above exclude parallel lines, so the denominator is nonzero. Moving
                            // from (0,0) to (10,0) across an edge from (5,-1) to (5,1) gives A =
                            // 0, Ceq = -5, a denominator of -10 and the hit (5,0).
                            float denominator = referenceXNormalCW * collisionEquationA -
                                collisionEquationB * referenceYNormalCW;

                            float collisionPositionX = (-C * collisionEquationA +
                                collisionEquationC * referenceYNormalCW) / denominator;

                            float collisionPositionY = (-referenceXNormalCW * collisionEquationC +
                                collisionEquationB * C) / denominator;

                            Vector2 possibleCollision = new Vector2(collisionPositionX, collisionPositionY);

                            if (possibleCollision.Length() < minLength)
                            {
                                // keeps the collision closest to the start position;
                                // the collision is stored relative to the start position
                                minLength = possibleCollision.Length();
                                collision = possibleCollision;
                                collisionNormal = (pointB - pointA).perpendicular().normalizedCopy();

                                // If adding the normal lengthens the move, the normal points along
                                // the motion and is flipped so that it faces back towards the
                                // start. A move of (10,0) with normal (1,0) compares 121 with 81,
                                // so the normal becomes (-1,0).
                                Vector2 testedDirection = endPos - startPos + collisionNormal;
                                Vector2 opositeTestedDirection = endPos - startPos - collisionNormal;
                                if (testedDirection.LengthSquared() >
                                    opositeTestedDirection.LengthSquared())
                                {
                                    collisionNormal = -collisionNormal;
                                }
                            }
                            
                            // didCollide is set for every crossed edge, while collision and the
                            // normal follow only the nearest one.
                            didCollide = true; // found at least one collision
                        }
                    }
                }
            }

            return collision + startPos;
        }
        // using static lists here instead of allocating new objects every time
        // reduces number of GC runs radically!
        static List<Polygon> foundPolygons = new List<Polygon>(100);

        public class PolygonsBag : IComparable
        {
            public float x;
            public List<Polygon> polygons = new List<Polygon>();

            /// <summary>
            /// Orders bags by x, so a sorted bag list has the order that the narrowing in
            /// movingPointCollision walks. The cast assumes other is a PolygonsBag.
            /// </summary>
            public int CompareTo(object other)
            {
                if (x < ((PolygonsBag)other).x)
                    return -1;
                else if (x > ((PolygonsBag)other).x)
                    return 1;
                return 0;
            }
        }
    }
}
