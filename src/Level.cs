using static Snakes.Blood;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Linq;
using System.Collections.Generic;

namespace Snakes
{
    /// <summary>
    /// Contains information about the currently loaded level. Level class is
    /// designed to be used as a singleton (only one loaded level at a time). 
    /// Future versions or expansions may include the ability to have multiple 
    /// <code>Level</code> classes, as indicated by the <code>Get</code>
    /// method, but currently only a single level is supported.
    /// </summary>
    /// <remarks>
    /// Never keep a reference to a <code>Level</code> class, it may have a
    /// limited life.
    /// 
    /// By convention all units of length are in meters.
    /// 
    /// </remarks>
    public class Level
    {
        private AILevelMap aiLevelMap = new AILevelMap();
        public AILevelMap AiLevelMap
        {
            get { return aiLevelMap; }
            set { aiLevelMap = value; }
        }

        private bool createItemsEnabled = true;
        public bool CreateItemsEnabled
        {
            get { return createItemsEnabled; }
            set { createItemsEnabled = value; }
        }

        // active players
        private List<Player> players = new List<Player>();
        /// <summary>
        /// Returns number of viewports that are currently displayed.
        /// </summary>
        public int NumDisplayedViewports
        {
            get
            {
                int num = 0;
                foreach (Player player in players)
                {
                    if (player.HasViewport)
                    {
                        num++;
                    }
                }

                return num;
            }
        }
        /// <summary>
        /// Shared by every Level and reused on each call, so a list returned by collideWithPlayers
        /// is overwritten by the next call.
        /// </summary>
        static List<Player> result = new List<Player>(); // for collideWithPlayers

        // all objects except players and bullets
        private List<GameObject> gameObjects = new List<GameObject>();
        /// <summary>
        /// Scratch buffer for updateGameObjects; it grows to twice the object count when too small
        /// and never shrinks.
        /// </summary>
        private GameObject[] gameObjectsCopy = new GameObject[1];

        // lights for the objects
        PointLight[] lights = new PointLight[DrawableObject.MaxPointLights];

        // level body
        private GameObject levelBody;
        public GameObject LevelBody
        {
            get { return levelBody; }
            set { levelBody = value; }
        }

        // minimap image
        private Texture2D minimap;
        public Texture2D Minimap { get { return minimap; } }

        private BloodMarks bloodMarks = new BloodMarks();

        // particles
        static private ParticleManager particleManager = new ParticleManager();

        /// <summary>
        /// Resolves through the game each time, so callers should not keep the returned Level.
        /// </summary>
        public static Level Get
        {
            get
            {
                return SnakesGame.Get.Level;
            }
        }

        public Level()
        {
            lastCreateItemAttempt = 0f;
        }

        internal BloodMarks existingBloodMarks
        {
            get { return bloodMarks; }
            set { bloodMarks = value; }
        }

        List<VertexPositionColorTexture> verts = new List<VertexPositionColorTexture>();
        VertexPositionColorTexture[] vertsArray = new VertexPositionColorTexture[ 64 ];
        /// <summary>
        /// Draws two thin crossing strips, scaled 300 long, at the origin and at the far corner of
        /// the level, with depth test off so they always show when preparing the minimap.
        /// </summary>
        public void drawMiniMapBounds(DrawParameters drawParameters)
        {
            verts.Clear();

            verts.AddRange(RenderTools.createQuad(
                  new Vector3(-0.5f, -0.5f, 0f)
                , 1f, Matrix.CreateScale(1f, 300f, 1f)
                , Vector2.Zero, Vector2.One, Color.White));
            verts.AddRange(RenderTools.createQuad(
                  new Vector3(-0.5f, -0.5f, 0f)
                , 1f, Matrix.CreateScale(300f, 1f, 1f)
                , Vector2.Zero, Vector2.One, Color.White));

            verts.AddRange(RenderTools.createQuad(
                  new Vector3(Size.X + 0.5f, Size.Y + 0.5f, 0f)
                , 1f, Matrix.CreateScale(1f, 300f, 1f)
                , Vector2.Zero, Vector2.One, Color.White));
            verts.AddRange(RenderTools.createQuad(
                  new Vector3(Size.X + 0.5f, Size.Y + 0.5f, 0f)
                , 1f, Matrix.CreateScale(300f, 1f, 1f)
                , Vector2.Zero, Vector2.One, Color.White));

            drawParameters.depthTestFunction = CompareFunction.Always;
            drawParameters.transparencyMode = DrawParameters.TransparencyMode.Blend;

            // CopyTo throws if the list outgrows the 64-slot array; four quads must fit into it.
            verts.CopyTo(vertsArray);
            
            RenderTools.drawTexturedMesh(
                drawParameters
                , vertsArray
                , verts.Count
                , SnakesGame.Get.Content.Load<Texture2D>("Models/white_square"));
        }

        /// <summary>
        /// Draws the game level.
        /// </summary>
        public void draw(DrawParameters drawParameters)
        {
            Profiler.start("Level.draw");

            Profiler.start("Level.levelbody.draw");
            levelBody.draw(drawParameters);
            Profiler.end();

            // In minimap preparation only the level body and the bounds are drawn; the outer
            // profiler section still has to be closed before returning.
            if (Debug.miniMapPreparation)
            {
                drawMiniMapBounds(drawParameters);
                Profiler.end();
                return;
            }
            
            Profiler.start("Level.gameObjects.draw");
            foreach (GameObject gameObject in gameObjects)
            {
                if (!gameObject.MarkedForRemove)
                {
                    gameObject.draw(drawParameters);
                }
            }
            Profiler.end();

            Profiler.start("Level.Bloodmarks.draw");
            existingBloodMarks.draw(drawParameters);
            Profiler.end();

            Profiler.start("Level.Players.draw");
            // Players are drawn in reverse list order.
            for (int playerIndex = players.Count - 1; playerIndex >= 0; playerIndex--)
            {
                players[playerIndex].draw(drawParameters);
            }
            Profiler.end();

            if (Debug.drawNavNodes)
            {
                drawNavNodes(drawParameters);
            }

            // we need to clear the Z buffer to be able to render the first person models on the very top
            // it is may not be very efficient but we need to do it right now            
            Profiler.start("Level.GraphicsDevice.clear");
            // Clearing only depth keeps the drawn colour, so secondDraw output lands over
            // everything drawn before.
            SnakesGame.Get.GraphicsDevice.Clear(ClearOptions.DepthBuffer, Color.Black, 1.0f, 0);
            Profiler.end();

            // drawing second pass is done after the z-buffer is cleared
            // and the rendered objects will be drawn over any other objects
            Profiler.start("Level.Players.secondDraw");
            foreach (Player player in players)
            {
                player.secondDraw(drawParameters);
            }
            Profiler.end();

            Profiler.start("Level.ParticleManager.Draw");
            ParticleManager.draw(drawParameters);
            Profiler.end();

            Profiler.end();
        }

        // meshless artifitial intelligence nav deubg draw
        List<VertexPositionColorTexture> navNodesVerts = new List<VertexPositionColorTexture>();
        /// <summary>
        /// Colours 30000 random points by the id of their nearest nav node, so each node's area
        /// shows as one colour patch. The points are built once and cached.
        /// </summary>
        private void drawNavNodes(DrawParameters drawParameters)
        {
            int numNodes = 30000;

            if (navNodesVerts.Count < numNodes)
            {
                for (int i = 0; i < numNodes; i++ )
                {
                    Vector2 find = SnakesGame.Random.randomVector2() * Size;
                    Vector2 closestNode = AiLevelMap.findClosestNavNode(find).position;

                    Color color = new Color(
                          ((int)closestNode.X * 83676 % 255) / 255f
                        , ((int)closestNode.Y * 123523 % 255) / 255f
                        , ((int)(closestNode.X + closestNode.Y) * 9941 % 255) / 255f
                    );

                    navNodesVerts.AddRange(RenderTools.createQuad(
                          find.toVector3()
                        , 0.2f
                        , Matrix.Identity
                        , Vector2.Zero, Vector2.One, color
                    ));
                }

                // Needs at least two players; both are moved to the level centre once, when the
                // points are built.
                players[0].Position = players[1].Position = Size / 2;
            }

            drawParameters.transparencyMode = DrawParameters.TransparencyMode.Blend;
            RenderTools.drawTexturedMesh(drawParameters, navNodesVerts.ToArray(), navNodesVerts.Count, RenderTools.WhiteSquare);
        }

        /// <summary>
        /// Gets and sets players currently in the level.
        /// </summary>
        public List<Player> Players
        {
            get { return players; }
            set { players = value; }
        }

        /// <summary>
        /// Object collides with level body.
        /// </summary>
        /// <param name="colliders"></param>
        /// <returns></returns>
        public List<Vector2> collideWithLevelBody(List<Polygon> colliders)
        {
            return Polygon.polygonListsCollision(colliders, levelBody.Colliders);
        }

        public List<Polygon> Colliders { get { return levelBody.Colliders; } }
        public List<Polygon> Outline { get { return levelBody.Outline; } }

        /// <summary>
        /// Moving object collides with players.
        /// </summary>
        /// <param name="colliders"></param>
        /// <returns>
        /// List of players with which this object collides.
        /// </returns>
        /// <remarks>
        /// The list is stored in a static List not to create a new one
        /// for each frame, so do not store a reference to it.
        /// </remarks>
        public List<Player> collideWithPlayers(List<Polygon> colliders)
        {
            result.Clear();
            foreach (Player player in players)
            {
                if (Polygon.polygonListsCollision(colliders, player.Colliders).Count > 0)
                {
                    result.Add(player);
                }
            }

            return result;
        }

        private void updatePlayers(float time)
        {
            Profiler.start("Level.updatePlayers");
            foreach (Player player in players)
            {
                player.update(time);
            }
            Profiler.end();
        }

        /// <summary>
        /// Fills the shared shader light slots one to one with the lights array; a removed light
        /// gets range 0 as well as being disabled.
        /// </summary>
        private void updateLights(float time)
        {
            for (int i = 0; i < lights.Length; i++)
            {
                // Every slot must hold a light, since update is called even on removed ones.
                lights[i].update(time);
                if (!lights[i].MarkedForRemove)
                {
                    PointLight pointLight = lights[i];
                    DrawableObject.PointLightsColors[i] = (pointLight.color * pointLight.power).toVector4();
                    DrawableObject.PointLightsEnabled[i] = true;
                    DrawableObject.PointLightsPositions[i] = pointLight.position.toVector4();
                    DrawableObject.PointLightsRanges[i] = pointLight.range;
                }
                else
                {
                    DrawableObject.PointLightsEnabled[i] = false;
                    DrawableObject.PointLightsRanges[i] = 0f;
                }
            }
        }

        /// <summary>
        /// Add new temporary light into a free slot.
        /// If all lights are in use, the new light is dropped.
        /// </summary>
        /// <param name="light"></param>
        public void addLight(PointLight light)
        {
            // A light goes only into a slot whose previous light is marked for removal; when none
            // is, the new light is silently dropped.
            for (int i = 0; i < lights.Length; i++)
            {
                if (lights[i].MarkedForRemove)
                {
                    lights[i] = light;
                    return;
                }
            }
        }
        /// <summary>
        /// Level size is the translation of the LEVEL_SIZE_ bone in the level model, so the model
        /// must contain that bone; the origin is the opposite corner.
        /// </summary>
        public Vector2 Size
        {
            get
            {
                ModelBone size = levelBody.getModel().Bones["LEVEL_SIZE_"];
                Vector2 transformed = Vector2.Transform(
                    Vector2.Zero, // source vector
                    levelBody.AbsoluteBoneTransforms[size.Index] // matrix
                );
                return transformed;
            }

        }

        protected List<GameObject> GameObjects
        {
            get { return gameObjects; }
            set { gameObjects = value; }
        }

        /// <summary>
        /// Add a new object to the level. After adding's finished invoke of
        /// a update method is reccomended to properly update the object.
        /// </summary>
        /// <param name="gameObject"></param>
        public void addGameObject(GameObject gameObject)
        {
            gameObjects.Add(gameObject);
        }

        public void updateGameObjects(float time)
        {
            Profiler.start("Level.updateGameObjects");
            // Doubling leaves room to grow, so the buffer is not reallocated each time one object
            // is added.
            if (gameObjectsCopy.Length < gameObjects.Count)
                gameObjectsCopy = new GameObject[gameObjects.Count * 2];

            // Objects are updated from a copy, so removing from gameObjects, or adding to it,
            // during the loop does not disturb iteration. Objects added this frame are not updated
            // until the next one.
            gameObjects.CopyTo(gameObjectsCopy);
            for (int count = gameObjects.Count, gameObjectIndex = 0; gameObjectIndex < count; gameObjectIndex++)
            {
                GameObject gameObject = gameObjectsCopy[gameObjectIndex];
                gameObject.update(time);
                if (gameObject.MarkedForRemove)
                {
                    gameObjects.Remove(gameObject);
                }
            }
            Profiler.start("Level.updateGameObjects.nullying");
            // Clears the whole buffer so removed objects are not kept alive by it.
            for (int i = 0; i < gameObjectsCopy.Length; i++)
            {
                gameObjectsCopy[i] = null;
            }
            Profiler.end();
            Profiler.end();
        }

        /// <summary>
        /// Updates the level and all its objects.
        /// </summary>
        /// <param name="time"></param>
        public void update(float time)
        {
            // Players update before objects, and lights last, so lights added during this frame's
            // updates are already in the shader data.
            Profiler.start("Level.update");
            updatePlayers(time);
            updateGameObjects(time);
            particleManager.update(time);
            existingBloodMarks.update(time);
            if (createItemsEnabled)
            {
                createItems(time);
            }
            updateLights(time);
            Profiler.end();
        }

        public ParticleManager ParticleManager
        {
            get { return particleManager;  }
        }

        /// <summary>
        /// Picks random points until one clears the level geometry and is far enough from every
        /// player. The required distance starts at a third of the level diagonal and shrinks by 0.8
        /// per try, so the player condition loosens; the loop never ends if no free spot exists.
        /// </summary>
        public void placeRandom(GameObject gameObject)
        {
            float spawnDistance = Size.Length() / 3;
            float nearestDistanceFromPlayer;
            do
            {
                spawnDistance *= 0.8f; // make the distance smaller each iteration
                gameObject.Position = Size * new Vector2((float)SnakesGame.Random.NextDouble(), (float)SnakesGame.Random.NextDouble());
                nearestDistanceFromPlayer = float.PositiveInfinity;
                foreach (Player player in Players)
                {
                    // Skips the object itself when it is one of the players.
                    if (player != gameObject && (player.Position - gameObject.Position).Length() < nearestDistanceFromPlayer)
                        nearestDistanceFromPlayer = (player.Position - gameObject.Position).Length();
                }
            } while (collideWithLevelBody(gameObject.Colliders).Count > 0 || nearestDistanceFromPlayer < spawnDistance);
        }

        private float lastCreateItemAttempt = 0f;
        private void createItems(float time)
        {
            Profiler.start("Level.createItems");
            lastCreateItemAttempt += time;

            // item is created once in timeBetweenAttempts seconds
            const float timeBetweenAttempts = 1f;
            if (lastCreateItemAttempt > timeBetweenAttempts)
            {
                // Subtracting keeps the remainder, so a long frame does not lose time; it still
                // allows at most one attempt per update.
                lastCreateItemAttempt -= timeBetweenAttempts;

                // let the item be created only 15% of times
                bool doCreateItem = SnakesGame.Random.NextDouble() < 0.15f;

                if (!doCreateItem)
                {
                    Profiler.end();
                    return;
                }

                // Four equal quarters choose health, ammo, shield or extra damage, so each type
                // has about 3.75% per second.
                float randomNumber = (float)SnakesGame.Random.NextDouble();
                Item newItem = null;
                if (randomNumber < 0.25f)
                {
                    newItem = new HealthItem();
                }
                else if (randomNumber < 0.5f)
                {
                    newItem = new AmmoItem();
                }
                else if (randomNumber < 0.75f)
                {
                    newItem = new ShieldItem();
                }
                else
                {
                    newItem = new ExtraDamageItem();
                }

                // Added before placing; placeRandom tests only colliders, not the list.
                gameObjects.Add(newItem);
                placeRandom(newItem);
            }
            Profiler.end();
        }

        /// <summary>
        /// Removes everything from level and marks blood areas as not simulated yet.
        /// </summary>
        public void clear()
        {
            players.Clear();

            gameObjects.Clear();

            this.ParticleManager.clear();

            bloodMarks.clear();

            // blood marks texture rendering thread
            Player.generateBlood();
        }

        public string loadedLevel;
        private ContentManager levelContentManager;
        private Model levelModel;
        /// <summary>
        /// Loads selected level.
        /// </summary>
        public void load(string name)
        {
            // Reloading the same name does nothing, so the current assets and AI map are kept.
            if (loadedLevel == null || !loadedLevel.Equals(name))
            {
                if (levelContentManager != null)
                {
                    // unload the previous level
                    levelContentManager.Dispose();
                }
                loadedLevel = name;
                levelContentManager = new ContentManager(SnakesGame.Get.Services, "Content");
                levelModel = levelContentManager.Load<Model>("Models\\levels\\" + name + "\\" + name);
                minimap = levelContentManager.Load<Texture2D>("Models\\levels\\" + name + "\\" + name + "_minimap");

                levelBody = new GameObject();
                levelBody.setModel(levelModel);
                // The level body must be set before the AI map is built from it.
                aiLevelMap.buildForLevel(this);
            }

        }

        public Vector3 LightDirection
        {
            get
            {
                // The direction comes from the translation of the LIGHT_DIRECTION_ bone,
                // normalized.
                ModelBone lightDirectionBone = levelBody.getModel().Bones["LIGHT_DIRECTION_"];
                Vector3 light = Vector3.Transform(
                    Vector3.Zero, // source vector
                    levelBody.AbsoluteBoneTransforms[lightDirectionBone.Index] // matrix
                );

                light.Normalize();
                return light;
            }
        }

    }
}
