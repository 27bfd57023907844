/*
 * Checks the polygon collision routines on axis-aligned boxes and on the loaded level's outline.
 * box lists the four corners in order and then computes the middle and bounding rectangle, which
 * must follow any change to Points. The class joins the "Game" collection because the last test
 * reads Level.Get, which needs the started game.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Snakes;
using Xunit;

namespace Snakes.Tests
{
    [Collection("Game")]
    public class PolygonTests
    {
        static Polygon box(float minX, float minY, float maxX, float maxY)
        {
            Polygon polygon = new Polygon();
            polygon.Points = new[] { new Vector2(minX, minY), new Vector2(maxX, minY), new Vector2(maxX, maxY), new Vector2(minX, maxY) };
            polygon.computeMiddleAndBoundingRect();
            return polygon;
        }

        [Fact]
        public void OverlappingBoxesArePushedApartAlongTheShallowestAxis()
        {
            Polygon a = box(0, 0, 2, 2);
            Polygon b = box(1.5f, 0.5f, 3.5f, 2.5f);

            Vector2 push = Polygon.collision(a, b);

            // Overlap is 0.5 along X and 1.5 along Y; objects move by minus the result, as
            // GameObject.stopOnCollision does, which takes A out of B to the left.
            Assert.Equal(0.5f, push.X, 3);
            Assert.Equal(0f, push.Y, 3);
            // Moving A by minus the push leaves the boxes touching at x = 1.5 with no overlap, so
            // collision then returns zero.
            a.Position -= push;
            Assert.Equal(Vector2.Zero, Polygon.collision(a, b));
        }

        [Fact]
        public void SeparatedBoxesDoNotCollide()
        {
            Assert.Equal(Vector2.Zero, Polygon.collision(box(0, 0, 1, 1), box(2, 0, 3, 1)));
            // The boxes share an X range but have a gap of 1 along Y, so even the fast test finds
            // no contact.
            Assert.False(Polygon.fastCollision(box(0, 0, 1, 1), box(0, 2, 1, 3)));
            // With no overlapping pair the result list is empty rather than null.
            Assert.Empty(Polygon.polygonListsCollision(new List<Polygon> { box(0, 0, 1, 1) }, new List<Polygon> { box(5, 5, 6, 6) }));
        }

        [Fact]
        public void MovingPointStopsAtTheFirstWall()
        {
            List<Polygon> walls = new List<Polygon> { box(4, -5, 5, 5), box(8, -5, 9, 5) };
            bool collided;

            // The walls span x 4 to 5 and 8 to 9 across y = 0; a point from x 0 to 10 meets the
            // near face of the first wall at x = 4 and never reaches the second.
            Vector2 hit = Polygon.movingPointCollision(walls, new Vector2(0, 0), new Vector2(10, 0), out collided);

            Assert.True(collided);
            Assert.Equal(4f, hit.X, 3);
        }

        /// <summary>A point leaving the level's outline on either side is stopped by the outer wall.</summary>
        [Theory]
        [InlineData(35, 45, 39)]
        [InlineData(5, -5, 1)]
        public void MovingPointAgainstTheLevelOutlineStopsAtTheOuterWall(float fromX, float toX, float wallX)
        {
            bool collided;
            Vector2 normal;

            // Both paths run along y = 12, one leaving to the right from 35 and one to the left
            // from 5, and must stop at the outer wall at x = 39 and x = 1.
            Vector2 hit = Polygon.movingPointCollision(Level.Get.LevelBody, new Vector2(fromX, 12), new Vector2(toX, 12), out collided, out normal);

            Assert.True(collided);
            Assert.Equal(wallX, hit.X, 3);
        }
    }
}
