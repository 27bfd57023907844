/*
 * Builds a navigation graph from a level model and finds shortest routes through it for AI
 * movement. buildForLevel places a node at each mesh bone whose own name, or whose parent's name,
 * starts with NAVIGATION_. It then adds a directed link from each node to every other node whose
 * straight segment crosses no level collider, and drops links that pass nearer to a third node.
 * findClosestNavNode maps a world position to its nearest node, and findPath runs a Dijkstra-style
 * search using scratch fields on each node stamped with a search counter. The reached-node buffer
 * and the returned path list are static, so every instance shares them and each findPath call
 * overwrites the previous result.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Diagnostics;

namespace Snakes
{
    /// <summary>
    /// NavNode graph class for every AI object
    /// </summary>
    public class AILevelMap
    {
        /// <summary>
        /// Graph vertex. visitedOn, distanceFromStart and previous are scratch values written by
        /// findPath and only meaningful for the search whose ID is stored in visitedOn.
        /// </summary>
        public class NavNode
        {
            public List<NavLink> links = new List<NavLink>();

            public Vector2 position;
            /// <summary>
            /// Holds the pathfindingID of the last search that reached this node, so nodes need no
            /// reset between searches: a stale ID counts as unreached.
            /// </summary>
            public int visitedOn;
            public float distanceFromStart;
            public NavNode previous;

            /// <summary>
            /// Orders nodes by ascending distanceFromStart for the Array.Sort in findPath; the same
            /// node compares as 0.
            /// </summary>
            public class NavNodesComparer : IComparer<NavNode>
            {
                public int Compare(NavNode x, NavNode y)
                {
                    if (x == y)
                    {
                        return 0;
                    }
                    else if(x.distanceFromStart > y.distanceFromStart)
                    {
                        return 1;
                    }
                    else
                    {
                        return -1;
                    }
                }
            }
        }
        public class NavLink
        {
            public NavNode target;
            /// <summary>
            /// Euclidean distance between the two node positions, used as the edge cost in
            /// findPath.
            /// </summary>
            public float length;
        }

        private List<NavNode> navNodes = new List<NavNode>();

        private const int maxNavNodes = 300;
        /// <summary>
        /// Static open list for findPath; each improving link appends one entry, so pending entries
        /// must stay below 300.
        /// </summary>
        private static NavNode[] reachedNodes = new NavNode[maxNavNodes];
        private int numReachedNodes = 0;
        private static List<NavNode> path = new List<NavNode>();
        /// <summary>
        /// Incremented at the start of each findPath call to mark which nodes the current search
        /// has reached.
        /// </summary>
        private int pathfindingID = 0;

        public void buildForLevel(Level level)
        {
            Model model = level.LevelBody.getModel();

            // Resets the nodes and the static scratch buffers, so calling buildForLevel again
            // replaces the previous level's graph.
            clear();

            foreach (ModelMesh mesh in model.Meshes)
            {
                if (mesh.ParentBone.Parent.Name.StartsWith("NAVIGATION_") ||
                    mesh.ParentBone.Name.StartsWith("NAVIGATION_"))
                {
                    ModelBone navigationBone = null;

                    // A mesh may sit under the navigation bone or be that bone itself; the parent
                    // is checked first, so it wins when both names match.
                    if (mesh.ParentBone.Parent.Name.StartsWith("NAVIGATION_"))
                    {
                        navigationBone = mesh.ParentBone.Parent;
                    }
                    else
                    {
                        navigationBone = mesh.ParentBone;
                    }

                    Matrix[] boneTransforms = new Matrix[model.Bones.Count];
                    // Absolute transforms combine each bone with its ancestors, giving the node's
                    // placement in the level rather than its offset from its parent.
                    model.CopyAbsoluteBoneTransformsTo(boneTransforms);

                    // M41 and M42 are the X and Y translation of the bone's absolute matrix; Z is
                    // dropped because the graph is 2D.
                    Vector2 position = new Vector2(boneTransforms[navigationBone.Index].M41,
                        boneTransforms[navigationBone.Index].M42);

                    NavNode node = new NavNode();
                    node.position = position;
                    navNodes.Add(node);
                }
            }

            // Fill each NavNode's links list

            foreach (NavNode sourceNode in navNodes)
            {
                foreach (NavNode targetNode in navNodes)
                {
                    if (targetNode == sourceNode)
                    {
                        continue;
                    }

                    bool collides;
                    // Each ordered pair is tested separately, so the links from A to B and from B
                    // to A are each decided by their own collision test.
                    Polygon.movingPointCollision(level.Colliders, sourceNode.position, targetNode.position,
                        out collides);

                    if (collides == false)
                    {
                        NavLink link = new NavLink();
                        link.target = targetNode;
                        link.length = (targetNode.position - sourceNode.position).Length();

                        sourceNode.links.Add(link);
                    }
                }
            }

            // Remove links which lead to close nodes with no links.

            foreach(NavNode sourceNode in navNodes)
            {
                // Iterates over a copy because links are removed from the list inside the loop.
                foreach(NavLink link in sourceNode.links.ToArray())
                {
                    int checkpoints = 10;
                    bool passesNearOtherNode = false;
                    // Samples nine points at 10%..90% of the segment; if any is nearest to a node
                    // other than the two ends, the link is dropped so routes go through that node.
                    // Example: source (0,0), target (10,0), a node at (5,0.5): the sample (5,0) is
                    // nearest to it, so the direct link is removed.
                    for (int i = 1; i < checkpoints; i++)
                    {
                        NavNode closestNode = findClosestNavNode(
                            (link.target.position - sourceNode.position) * ((float)i) / checkpoints + sourceNode.position);

                        if (closestNode != sourceNode && closestNode != link.target)
                        {
                            passesNearOtherNode = true;
                        }
                    }

                    if (passesNearOtherNode)
                    {
                        sourceNode.links.Remove(link);
                    }
                    // Checked after each examined link, so it fires as soon as pruning leaves a
                    // node with no links.
                    Trace.Assert(sourceNode.links.Count > 0);
                }
            }
        }

        /// <summary>
        /// Linear scan by Euclidean distance; returns null on an empty graph, and on ties the first
        /// node found is kept, since only strictly smaller distances replace it.
        /// </summary>
        public NavNode findClosestNavNode(Vector2 position)
        {
            float closestScore = float.PositiveInfinity;
            NavNode closest = null;

            foreach (NavNode node in navNodes)
            {
                float score = (position - node.position).Length();
                if (score < closestScore)
                {
                    closestScore = score;
                    closest = node;
                }
            }

            return closest;
        }

        /// <summary>
        /// Returns the nodes from start to target inclusive in the shared static path list, so a
        /// caller must copy it before the next findPath or clear.
        /// </summary>
        public List<NavNode> findPath(NavNode start, NavNode target)
        {
            pathfindingID++;

            start.visitedOn = pathfindingID;
            start.distanceFromStart = 0;
            start.previous = null;

            reachedNodes[0] = start;
            numReachedNodes = 1;

            NavNode currentNode = null;
            do
            {
                // Sorts the list by distance from the start, takes the front (the nearest node)
                // and shifts the rest down, so the target is reached by its shortest route.
                Array.Sort(reachedNodes, 0, numReachedNodes, new NavNode.NavNodesComparer());
                currentNode = reachedNodes[0];

                // Removes the front entry by shifting the rest down one slot, keeping pending
                // entries contiguous from index 0.
                for (int i = 1; i < numReachedNodes; i++)
                {
                    reachedNodes[i - 1] = reachedNodes[i];
                }

                numReachedNodes--;

                foreach (NavLink link in currentNode.links)
                {
                    NavNode node = link.target;

                    // A node is queued when this search has not reached it yet or this link gives
                    // a shorter route; an improved node can therefore sit in the list more than
                    // once.
                    if (node.visitedOn != pathfindingID ||
                        link.target.distanceFromStart > currentNode.distanceFromStart + link.length)
                    {
                        node.previous = currentNode;
                        node.distanceFromStart = currentNode.distanceFromStart + link.length;
                        reachedNodes[numReachedNodes++] = node;
                        node.visitedOn = pathfindingID;
                    }
                }                
            } while (currentNode != target && numReachedNodes != 0);

            // The loop ends when the target is taken from the front, which with non-negative
            // lengths is its shortest distance, or when nothing remains to expand; the assertion
            // reports the latter case.
            Trace.Assert(currentNode == target, "Couldn't find path to target node!");

            path.Clear();

            // Follows previous back from the target until start, whose previous was set to null,
            // then reverses the list so it runs start-first.
            do
            {
                path.Add(currentNode);
                currentNode = currentNode.previous;
            } while (currentNode != null);

            path.Reverse();

            return path;
        }

        /// <summary>
        /// The reached buffer and path are static, so clearing them also affects every other
        /// AILevelMap instance.
        /// </summary>
        public void clear()
        {
            navNodes.Clear();
            for (int i = 0; i < reachedNodes.Length; i++)
            {
                reachedNodes[i] = null;
            }
            path.Clear();
        }
    }
}
