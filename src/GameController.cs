/*
 * Runs one endless-road game: it streams road pieces and roadside props ahead of the bus, spawns
 * and recycles traffic, obstacles, telolet areas, characters and coins through pooled
 * ObjectController instances, and tracks score, fever, pause, tutorial and revive state.
 * FixedUpdate does all spawning and cleanup against a real distance, which is the player's local z
 * plus depthResetCounter times Global.PlayerMaxDepth. When the bus passes PlayerMaxDepth,
 * FixedUpdate moves it back by that amount and calls ResetZ on the camera, each pool, the fever
 * trail and each theme. Update handles the per-frame road bend, swipe input, difficulty and fever
 * visuals, and LateUpdate refreshes the text. The telolet panel reports its outcome through the
 * OnTeloletFinished handler hooked in Awake, and the public methods update gameResult and the
 * action panels when invoked.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using SecPlayerPrefs;

namespace Telolet {
    public class GameController : MonoBehaviour {
        
        /// <summary>
        /// True while either the pause menu or the telolet tutorial window is active. Pause and
        /// Unpause both test this, so an open tutorial also blocks Pause.
        /// </summary>
        public bool isPaused {
            get {
                return pause.gameObject.activeSelf || windowTutorialTelolet.gameObject.activeSelf;
            }
        }

        /// <summary>
        /// Each empty Serializable subclass gives an ObjectDescriptor&lt;T&gt; a concrete,
        /// non-generic type, so the descriptor arrays below can be filled in the inspector.
        /// </summary>
        [Serializable]
        public class VehicleDescriptor : ObjectDescriptor<Vehicle> {
        }

        [Serializable]
        public class ObstacleDescriptor : ObjectDescriptor<Obstacle> {
        }

        [Serializable]
        public class CharacterDescriptor : ObjectDescriptor<Character> {
        }

        [Serializable]
        public class TeloletDescriptor : ObjectDescriptor<TeloletArea> {
        }

        [Serializable]
        public class CoinDescriptor : ObjectDescriptor<Coin> {
        }

        [Serializable]
        public class AlertDescriptor : ObjectDescriptor<Alert> {
        }

        [Serializable]
        public class PopupCoinDescriptor : ObjectDescriptor<PopupCoin> {
        }

        [Serializable]
        public class ShadowProjectorDescriptor : ObjectDescriptor<ShadowProjector> {
        }

        public enum RoadStateType {
            Straight,
            TurnLeft,
            TurnRight
        }

        /// <summary>
        /// Current road bend. lifeTime counts down in speed-scaled seconds in UpdateRoadState, and
        /// magnitude is the turn factor that a left or right bend steers toward.
        /// </summary>
        public struct RoadState {
            public RoadStateType type;
            public float lifeTime;
            public float magnitude;
        }

        /// <summary>
        /// Real, unwrapped z where the next road piece will start. It only grows as roads are
        /// added, and placement converts it to local space by subtracting the wrapped offset.
        /// </summary>
        float depth;
        /// <summary>
        /// Number of times the player has been shifted back by Global.PlayerMaxDepth. Real distance
        /// is local z plus this count times PlayerMaxDepth.
        /// </summary>
        long depthResetCounter;
        ObjectController<Vehicle> vehicleController;
        ObjectController<Obstacle> obstacleController;
        ObjectController<Character> charController;
        ObjectController<TeloletArea> teloletController;
        ObjectController<Coin> coinController;
        ObjectController<Alert> alertController;
        ObjectController<PopupCoin> popupCoinController;
        ObjectController<ShadowProjector> shadowProjectorController;

        [HideInInspector]
        public RoadState roadState;

        [HideInInspector]
        public GameResult gameResult;

        Vector3 mousePosition;

        /// <summary>
        /// Smoothed bend value sent to shaders. It eases toward 0 on straights and toward plus or
        /// minus roadState.magnitude in turns.
        /// </summary>
        float roadStateTurnFactor;

        /// <summary>
        /// Starts at zero, so the first fixed step with a live, forward-moving player spawns a
        /// vehicle at once.
        /// </summary>
        float nextVehicleSpawn;

        float nextObstacleSpawn;

        /// <summary>
        /// Theme of the last road piece placed. It differs from currentTheme only between a theme
        /// switch and the next road, and that road blends the two themes.
        /// </summary>
        Theme previousTheme;
        Theme currentTheme;
        float nextTheme;

        float nextTelolet;

        /// <summary>
        /// Fever coin state, armed by a telolet success. feverNextCoin is the distance left to the
        /// next line, feverCoinPath is the lane of that line, and feverCoinPathDirection is the
        /// lane step of +1 or -1.
        /// </summary>
        float nextCoin;
        float feverNextCoin;
        int feverCoinPath;
        int feverCoinPathDirection;
        /// <summary>
        /// Time left before the fever text is shown again. The fever lead-in sets it, and the fever
        /// itself counts it down.
        /// </summary>
        float feverAmbientDuration;

        /// <summary>
        /// Real-distance mark for the next coin bonus. It starts at 1000 and rises by 1000 after
        /// each bonus.
        /// </summary>
        int lastBonusScore;

        public VehicleDescriptor[] vehicleDescriptors;
        public ObstacleDescriptor[] obstacleDescriptors;
        public CharacterDescriptor[] characterDescriptors;
        public TeloletDescriptor[] teloletDescriptors;
        public CoinDescriptor[] coinDescriptors;
        public AlertDescriptor[] alertDescriptors;
        public PopupCoinDescriptor[] popupCoinDescriptors;
        public ShadowProjectorDescriptor[] shadowProjectorDescriptors; 

        public Theme[] themes;

        public Transform objects;
        public ParticleSystem smoke;
        public ParticleSystem crashSmoke;

        public PlayerCamera playerCamera;
        public Player player;
        public Button buttonMute;
        public Button buttonUnmute;

        public Text textItemCount;
        public Text textSpeed;
        public Text textScore;
        public Text textCoin;

        public UI.PanelAction panelActionAirTime;
        public UI.PanelAction panelActionSideWheelie;
        public UI.PanelAction panelAction1000pts;
        public UI.PanelTelolet panelTelolet;

        public UI.FeverBar feverBar;
        public UI.FeverText feverText;

        public FeverTrail feverTrail;
        
        public UI.StartingLights startingLights;

        public UI.WindowRevive windowRevive;
        /// <summary>
        /// Set by the first AskRevive call, so the revive window opens at most once per game.
        /// </summary>
        bool reviveAsked;

        public RectTransform windowTutorialTelolet;
        /// <summary>
        /// Loaded from prefs in Awake and set after the first successful telolet, so the tutorial
        /// shows once.
        /// </summary>
        bool tutorialTeloletShown;

        public UI.Pause pause;

        public AudioClip bgm;
        public AudioClip soundCoin;
        public AudioClip soundCoin20;
        public AudioClip bgmFever;

        /// <summary>
        /// False after Awake and again after Revive. While it is false, swipes are ignored, telolet
        /// areas do not spawn, and vehicles use only the slow spawn mode.
        /// </summary>
        [HideInInspector]
        public bool started = false;

        /// <summary>
        /// Integer level derived from real distance in UpdateDifficultyLevel. It scales vehicle
        /// spawns and turns obstacles on from level 1.
        /// </summary>
        [HideInInspector]
        public int difficultyLevel = 0;

        void Awake() {
            // Every pool parents its instances under objects.
            vehicleController = new ObjectController<Vehicle>(objects, vehicleDescriptors);
            obstacleController = new ObjectController<Obstacle>(objects, obstacleDescriptors);
            charController = new ObjectController<Character>(objects, characterDescriptors);
            teloletController = new ObjectController<TeloletArea>(objects, teloletDescriptors);
            coinController = new ObjectController<Coin>(objects, coinDescriptors);
            alertController = new ObjectController<Alert>(objects, alertDescriptors);
            popupCoinController = new ObjectController<PopupCoin>(objects, popupCoinDescriptors);
            shadowProjectorController = new ObjectController<ShadowProjector>(objects, shadowProjectorDescriptors);
            depth = 0f;
            depthResetCounter = 0;

            roadState.type = RoadStateType.Straight;
            // The game opens on a straight with zero magnitude, so roadStateTurnFactor stays 0
            // until the first state change.
            roadState.lifeTime = UnityEngine.Random.Range(Global.RoadStraightMinTime, Global.RoadStraightMaxTime);
            roadState.magnitude = 0f;

            gameResult = new GameResult();

            difficultyLevel = 0;

            // Zero forces UpdateTheme to pick a theme at once. Because currentTheme is still null,
            // that call also sets previousTheme, so the first road does not blend.
            nextTheme = 0f;
            // Each theme builds its own road and prop pools under objects. The random pick in
            // UpdateTheme needs at least one entry.
            for(int i = 0; i < themes.Length; i++) {
                themes[i].Init(objects);
            }
            UpdateTheme();

            // A third of a normal interval, so the first telolet area comes sooner than later
            // ones.
            nextTelolet = UnityEngine.Random.Range(Global.TeloletMinTime, Global.TeloletMaxTime) / 3f;

            nextCoin = UnityEngine.Random.Range(Global.CoinMinTime, Global.CoinMaxTime);

            nextObstacleSpawn = UnityEngine.Random.Range(Global.ObstacleSpawnMinTime, Global.ObstacleSpawnMaxTime);

            player.controller = this;
            // The bus starts at local z 2, which counts as 2 units of real distance while
            // depthResetCounter is 0.
            player.transform.localPosition = new Vector3(player.transform.localPosition.x, player.transform.localPosition.y, 2f);
            // The selected bus prefab becomes a child of player at zero local offset. Its shop
            // entry is stored as player.data, which OnTeloletFinished uses for the telolet sound.
            ShopData.Bus bus = Global.instance.GetSelectedBus();
            Transform newBus = Instantiate(bus.prefab);
            newBus.transform.SetParent(player.transform, false);
            newBus.transform.localPosition = Vector3.zero;
            player.data = bus;
            // The telolet panel stays hidden until EnterTelolet opens it. Its finish event goes to
            // OnTeloletFinished.
            panelTelolet.gameObject.SetActive(false);
            panelTelolet.OnTeloletFinished += OnTeloletFinished;

            lastBonusScore = 1000;

            // The same key is written by ShowTutorial, so the tutorial is skipped in later games
            // once it has shown.
            tutorialTeloletShown = SecurePlayerPrefs.GetBool("tutorialTelolet");
        }

        /// <summary>
        /// Each theme disposes of what it built in Init, and then unused assets are unloaded.
        /// </summary>
        void OnDestroy() {
            for(int i = 0; i < themes.Length; i++) {
                themes[i].Dispose();
            }
            Resources.UnloadUnusedAssets();

        }

        /// <summary>
        /// Counts down by fixedDeltaTime, so it belongs in FixedUpdate. The call from Awake starts
        /// at 0 and picks a theme immediately.
        /// </summary>
        void UpdateTheme() {
            nextTheme -= Time.fixedDeltaTime;
            if(nextTheme <= 0f) {
                var first = currentTheme == null;
                // A switch changes only currentTheme. previousTheme keeps the old theme until
                // UpdateRoads places the next road, which lets that road morph between the two.
                currentTheme = themes[UnityEngine.Random.Range(0, themes.Length)];
                if(first) {
                    previousTheme = currentTheme;
                }
                nextTheme = UnityEngine.Random.Range(Global.ThemeMinTime, Global.ThemeMaxTime);
            }
        }

        /// <summary>
        /// playerRealDepth is the wrapped offset (counter times PlayerMaxDepth), and
        /// playerRealPositionZ is the player's real z.
        /// </summary>
        void UpdateRoads(float playerRealDepth, float playerRealPositionZ) {
            // Roads are appended until the generated end is more than FrontDepthThreshold ahead of
            // the player. For example, with a threshold of 200 and the player at real z 1000,
            // pieces are added while depth is at most 1200.
            while(depth - Global.FrontDepthThreshold <= playerRealPositionZ) {
                Road road = currentTheme.GetRoadController().NewRandom();
                road.Recycle(previousTheme, currentTheme);
                // The road is placed in local space: its real start minus the wrapped offset.
                road.transform.position = new Vector3(0f, 0f, depth - playerRealDepth);
                var morph = previousTheme != currentTheme;

                // UpdateProps reads road.transform.position.z, so it must run after the road is
                // positioned.
                UpdateProps(road, morph);
                // Only the first road after a theme change blends. Updating previousTheme here
                // makes the following roads a single theme.
                previousTheme = currentTheme;
                depth += road.length;
            }

            // The score is the rounded real distance travelled.
            gameResult.score.Set(Mathf.RoundToInt(playerRealPositionZ));
            // At most one bonus is given per fixed step. If real z passes two thousand-marks at
            // once, the second bonus follows on the next step, because the check still holds.
            if(playerRealPositionZ > lastBonusScore) {
                CollectCoin1000ptsBonus();
                lastBonusScore += 1000;
            }

            // Cleanup scans every theme, since roads of an earlier theme can still lie behind the
            // player. After a recycle the index stays put, so the item now at that slot is checked
            // next.
            foreach(Theme theme in themes) {
                ObjectController<Road> roadController = theme.GetRoadController();
                int i = 0;
                while(i < roadController.count) {
                    Road road = roadController.Get(i);
                    if(player.transform.position.z - road.transform.position.z > Global.BackDepthThreshold) {
                        roadController.Recycle(road);
                    } else {
                        i++;
                    }
                }
            }
        }

        void UpdateRoadState() {
            // Scaling by forward speed makes the bend timer and easing follow distance rather than
            // time. A stopped bus freezes the road shape, and a negative speed runs them
            // backwards.
            float vel = player.body.velocity.z * Global.RoadTurnPlayerVelocityFactor;
            roadState.lifeTime -= Time.deltaTime * vel;
            if(roadState.lifeTime <= 0f) {
                // Integer Random.Range excludes its upper bound, so the three states are equally
                // likely, including another straight.
                switch(UnityEngine.Random.Range(0, 3)) {
                case 0:
                    roadState = new RoadState {
                        type = RoadStateType.Straight,
                        lifeTime = UnityEngine.Random.Range(Global.RoadStraightMinTime, Global.RoadStraightMaxTime),
                        magnitude = UnityEngine.Random.Range(Global.RoadTurnMinMagnitude, Global.RoadTurnMaxMagnitude)
                    };
                    break;
                case 1:
                    roadState = new RoadState {
                        type = RoadStateType.TurnLeft,
                        lifeTime = UnityEngine.Random.Range(Global.RoadTurnMinTime, Global.RoadTurnMaxTime),
                        magnitude = UnityEngine.Random.Range(Global.RoadTurnMinMagnitude, Global.RoadTurnMaxMagnitude)
                    };
                    break;
                case 2:
                    roadState = new RoadState {
                        type = RoadStateType.TurnRight,
                        lifeTime = UnityEngine.Random.Range(Global.RoadTurnMinTime, Global.RoadTurnMaxTime),
                        magnitude = UnityEngine.Random.Range(Global.RoadTurnMinMagnitude, Global.RoadTurnMaxMagnitude)
                    };
                    break;
                }
            }

            switch(roadState.type) {
            // Straights ease the factor back toward zero and snap it to exactly zero once it is
            // inside RoadTurnEpsilon.
            case RoadStateType.Straight:
                if(roadStateTurnFactor > 0f) {
                    roadStateTurnFactor -= Global.RoadTurnVelocity * Time.deltaTime * vel;
                } else if(roadStateTurnFactor < 0f) {
                    roadStateTurnFactor += Global.RoadTurnVelocity * Time.deltaTime * vel;
                }
                if(Mathf.Abs(roadStateTurnFactor) < Global.RoadTurnEpsilon) {
                    roadStateTurnFactor = 0f;
                }
                break;
            case RoadStateType.TurnLeft:
                // Turns push the factor toward the signed magnitude. There is no snap, so near the
                // target it keeps stepping back and forth by one increment each frame.
                if(roadStateTurnFactor > -roadState.magnitude) {
                    roadStateTurnFactor -= Global.RoadTurnVelocity * Time.deltaTime * vel;
                } else {
                    roadStateTurnFactor += Global.RoadTurnVelocity * Time.deltaTime * vel;
                }
                break;
            case RoadStateType.TurnRight:
                if(roadStateTurnFactor < roadState.magnitude) {
                    roadStateTurnFactor += Global.RoadTurnVelocity * Time.deltaTime * vel;
                } else {
                    roadStateTurnFactor -= Global.RoadTurnVelocity * Time.deltaTime * vel;
                }
                break;
            }

            // The bend is published as a global shader float under Global.ParamTurnFactor, so
            // every material reading that name sees the same value.
            Shader.SetGlobalFloat(Global.ParamTurnFactor, roadStateTurnFactor);
        }

        void UpdateProps(Road road, bool morph) {
            // This local z of the road start was set by UpdateRoads just before the call, and it
            // hides the depth field.
            var depth = road.transform.position.z;
            if(road.treeSpawnLocations.Length > 0) {
                // Trees are spaced by a fresh random gap each step. The first half of the road
                // takes trees from the previous theme and the second half from the current one,
                // which produces the blend after a switch.
                for(float z = depth; z < depth + road.length; z += UnityEngine.Random.Range(Global.RoadTreeMinDistance, Global.RoadTreeMaxDistance)) {
                    Theme theme = currentTheme;
                    if(z < depth + road.length / 2f) {
                        theme = previousTheme;
                    }
                    // A theme without trees leaves that stretch bare.
                    if(theme.trees != null && theme.trees.Length > 0) {
                        PropTree tree = theme.GetTreeController().NewRandom();
                        // The side is picked from the road's allowed locations. Left gives x in
                        // [-RoadTreeMaxX, -RoadTreeMinX], and any other location gives the mirror
                        // range on the right.
                        Road.SpawnLocation location = road.treeSpawnLocations[UnityEngine.Random.Range(0, road.treeSpawnLocations.Length)];
                        float x = 0f;
                        if(location == Road.SpawnLocation.Left) {
                            x = UnityEngine.Random.Range(-Global.RoadTreeMaxX, -Global.RoadTreeMinX);
                        } else {
                            x = UnityEngine.Random.Range(Global.RoadTreeMinX, Global.RoadTreeMaxX);
                        }
                        tree.transform.position = new Vector3(x, 0f, z);
                        tree.transform.rotation = Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f);
                    }
                }
            }

            if(road.mountainSpawnLocations.Length > 0) {
                // Mountains follow the same half-and-half theme rule, with their own spacing, a y
                // offset and a random uniform scale.
                for(float z = depth; z < depth + road.length; z += UnityEngine.Random.Range(Global.RoadMountainMinDistance, Global.RoadMountainMaxDistance)) {
                    Theme theme = currentTheme;
                    if(z < depth + road.length / 2f) {
                        theme = previousTheme;
                    }
                    if(theme.mountains != null && theme.mountains.Length > 0) {
                        PropMountain mountain = theme.GetMountainController().NewRandom();
                        Road.SpawnLocation location = road.mountainSpawnLocations[UnityEngine.Random.Range(0, road.mountainSpawnLocations.Length)];
                        float x = 0f;
                        if(location == Road.SpawnLocation.Left) {
                            x = UnityEngine.Random.Range(-Global.RoadMountainMaxX, -Global.RoadMountainMinX);
                        } else {
                            x = UnityEngine.Random.Range(Global.RoadMountainMinX, Global.RoadMountainMaxX);
                        }
                        mountain.transform.position = new Vector3(x, Global.RoadMountainOffsetY, z);
                        float scale = UnityEngine.Random.Range(Global.RoadMountainMinScale, Global.RoadMountainMaxScale);
                        mountain.transform.localScale = Vector3.one * scale;
                        // Integer Range(0, 2) yields 0 or 1, a fair flip between the two facings.
                        if(UnityEngine.Random.Range(0, 2) == 0) {
                            mountain.transform.rotation = Quaternion.Euler(Vector3.zero);
                        } else {
                            mountain.transform.rotation = Quaternion.Euler(Vector3.up * 180f);
                        }
                    }
                }
            }

            if(road.buildingSpawnLocations.Length > 0) {
                // Buildings use a fixed spacing and always come in pairs, one on each side. Only
                // whether the road has any building locations is checked, not which sides they
                // name.
                for(float z = depth; z < depth + road.length; z += Global.RoadBuildingDistance) {
                    Theme theme = currentTheme;
                    if(z < depth + road.length / 2f) {
                        theme = previousTheme;
                    }
                    if(theme.buildings != null && theme.buildings.Length > 0) {
                        PropBuilding building = theme.GetBuildingController().NewRandom();
                        building.transform.position = new Vector3(-Global.RoadBuildingPositionX, Global.RoadBuildingPositionY, z);
                        building = theme.GetBuildingController().NewRandom();
                        building.transform.position = new Vector3(Global.RoadBuildingPositionX, Global.RoadBuildingPositionY, z);
                    }
                }
            }
        }

        /// <summary>
        /// Props of every theme that fall more than PropsBackDepthThreshold behind the player
        /// return to their pools. The scan uses the same keep-the-index-on-recycle pattern as the
        /// road cleanup.
        /// </summary>
        void UpdatePropsCleanup() {
            foreach(Theme theme in themes) {
                ObjectController<PropTree> treeController = theme.GetTreeController();
                {
                    int i = 0;
                    while(i < treeController.count) {
                        PropTree tree = treeController.Get(i);
                        if(player.transform.position.z - tree.transform.position.z > Global.PropsBackDepthThreshold) {
                            treeController.Recycle(tree);
                        } else {
                            i++;
                        }
                    }
                }
                ObjectController<PropMountain> mountainController = theme.GetMountainController();
                {
                    int i = 0;
                    while(i < mountainController.count) {
                        PropMountain mountain = mountainController.Get(i);
                        if(player.transform.position.z - mountain.transform.position.z > Global.PropsBackDepthThreshold) {
                            mountainController.Recycle(mountain);
                        } else {
                            i++;
                        }
                    }
                }
                ObjectController<PropBuilding> buildingController = theme.GetBuildingController();
                {
                    int i = 0;
                    while(i < buildingController.count) {
                        PropBuilding building = buildingController.Get(i);
                        if(player.transform.position.z - building.transform.position.z > Global.PropsBackDepthThreshold) {
                            buildingController.Recycle(building);
                        } else {
                            i++;
                        }
                    }
                }
            }
        }

        void UpdateVehicles(float playerRealDepth) {
            if(!player.ragdoll) {
                // The timer drains with player speed and a difficulty multiplier clamped to [1,
                // AISpawnDifficultyLimit]. Level 0 therefore spawns like level 1, and the rate
                // stops rising past the limit. Nothing spawns while the player is crashed.
                nextVehicleSpawn -= Time.fixedDeltaTime * (player.velocity.z * Global.AISpawnPlayerVelocityFactor) * (Mathf.Clamp(difficultyLevel, 1, Global.AISpawnDifficultyLimit) * Global.AISpawnDifficultyFactor);
                if(nextVehicleSpawn <= 0f) {
                    Vehicle vehicle = vehicleController.NewRandom();
                    vehicle.Recycle(this);
                    // Integer Range with max + 1 makes both RoadPathMin and RoadPathMax possible
                    // lanes.
                    var path = UnityEngine.Random.Range(Global.RoadPathMin, Global.RoadPathMax + 1);
                    // Before the start, or on a normal roll, the vehicle appears 50 units short of
                    // the generated road end at half to full AIMinVelocity. Otherwise it appears
                    // 50 units behind the player at 0.8 to 1.2 times the faster of AIMaxVelocity
                    // and the player, so it catches up from behind.
                    if(!started || vehicle.RollNormalOrFast() == 0) {
                        vehicle.transform.position = new Vector3(path * Global.RoadPathWidth, 0f, depth - playerRealDepth - 50f);
                        vehicle.velocity = Vector3.forward * UnityEngine.Random.Range(.5f, 1f) * Global.AIMinVelocity;
                    } else {
                        vehicle.transform.position = new Vector3(path * Global.RoadPathWidth, 0f, player.transform.position.z - 50f);
                        vehicle.velocity = Vector3.forward * UnityEngine.Random.Range(.8f, 1.2f) * Mathf.Max(Global.AIMaxVelocity, player.body.velocity.z);
                    }
                    vehicle.path = path;
                    nextVehicleSpawn = UnityEngine.Random.Range(Global.AISpawnMinTime, Global.AISpawnMaxTime);
                }
            }
            {
                // A vehicle is recycled if it is a little behind and either slower or crashed. It
                // is also recycled if it is far behind, more than AIMaxDepth ahead, or its body
                // has dropped below y -0.5.
                int i = 0;
                while(i < vehicleController.count) {
                    Vehicle vehicle = vehicleController.Get(i);
                    var relativeZ = player.transform.position.z - vehicle.transform.position.z;
                    if((relativeZ > Global.ShortBackDepthThreshold && (vehicle.velocity.z < player.velocity.z || vehicle.ragdoll)) || relativeZ > Global.BackDepthThreshold || vehicle.transform.position.z - player.transform.position.z > Global.AIMaxDepth || vehicle.body.position.y < -.5f) {
                        vehicleController.Recycle(vehicle);
                    } else {
                        i++;
                    }
                }
            }
        }

        void UpdateObstacles(float playerRealDepth) {

            // No obstacles are planned while the player is crashed, in fever, or about to enter
            // it.
            if(!player.ragdoll && !player.fever && !player.willFever) {
                nextObstacleSpawn -= Time.fixedDeltaTime * (player.body.velocity.z * Global.ObstacleSpawnPlayerVelocityFactor);
                if(nextObstacleSpawn <= 0f) {
                    // Below level 1 the timer still fires and resets but places nothing, so
                    // obstacles begin only once the player reaches level 1.
                    if(difficultyLevel >= 1) {
                        Obstacle obstacle = obstacleController.NewRandom();
                        var path = UnityEngine.Random.Range(Global.RoadPathMin, Global.RoadPathMax + 1);
                        // The obstacle gets a lane from the inclusive path range, keeps the
                        // prefab's height, and sits up to 50 units short of the generated road
                        // end.
                        obstacle.transform.position = new Vector3(path * Global.RoadPathWidth, obstacle.transform.position.y, depth - playerRealDepth - UnityEngine.Random.Range(0f, 50f));
                    }
                    nextObstacleSpawn = UnityEngine.Random.Range(Global.ObstacleSpawnMinTime, Global.ObstacleSpawnMaxTime);
                    // Each obstacle slot pushes the next telolet a quarter interval later, which
                    // keeps the two apart.
                    nextTelolet += UnityEngine.Random.Range(Global.TeloletMinTime, Global.TeloletMaxTime) / 4f;
                }
            }
            {
                int i = 0;
                while(i < obstacleController.count) {
                    Obstacle obstacle = obstacleController.Get(i);
                    if(player.transform.position.z - obstacle.transform.position.z > Global.BackDepthThreshold) {
                        obstacleController.Recycle(obstacle);
                    } else {
                        i++;
                    }
                }
            }
        }
        
        /// <summary>
        /// Characters are spawned by UpdateTelolet and only cleaned up here, once they fall
        /// BackDepthThreshold behind.
        /// </summary>
        void UpdateCharacters() {
            {
                int i = 0;
                while(i < charController.count) {
                    Character character = charController.Get(i);
                    if(player.transform.position.z - character.transform.position.z > Global.BackDepthThreshold) {
                        charController.Recycle(character);
                    } else {
                        i++;
                    }
                }
            }
        }

        void UpdateTelolet(float playerRealDepth) {

            // Telolet areas appear only once the game has started, with a live bus, outside fever,
            // and while the fever bar is not full.
            if(started && !player.ragdoll && !player.fever && !feverBar.isCompleted) {

                nextTelolet -= Time.fixedDeltaTime * (Global.TeloletVelocityFactor * player.body.velocity.z);

                if(nextTelolet <= 0f) {
                    // Integer Range(-1, 2) picks a lane offset of -1, 0 or 1 path widths.
                    var x = UnityEngine.Random.Range(-1, 2);
                    TeloletArea area = teloletController.NewRandom();
                    area.Recycle();
                    // The area is placed just above the road surface at the generated road end.
                    area.transform.position = new Vector3(x * Global.RoadPathWidth, .01f, depth - playerRealDepth);
                    // One character is placed at each offset the area defines, relative to the
                    // area.
                    for(int i = 0; i < area.charOffets.Length; i++) {
                        Character character = charController.NewRandom();
                        character.transform.position = area.transform.position + area.charOffets[i];
                    }
                    nextTelolet = UnityEngine.Random.Range(Global.TeloletMinTime, Global.TeloletMaxTime);
                    // The obstacle timer gets a full extra interval, so an obstacle does not come
                    // right after a telolet area.
                    nextObstacleSpawn += UnityEngine.Random.Range(Global.ObstacleSpawnMinTime, Global.ObstacleSpawnMaxTime);

                }
            }
            {
                int i = 0;
                while(i < teloletController.count) {
                    TeloletArea area = teloletController.Get(i);
                    if(player.transform.position.z - area.transform.position.z > Global.BackDepthThreshold) {
                        teloletController.Recycle(area);
                    } else {
                        i++;
                    }
                }
            }
        }

        void UpdateCoin(float playerRealDepth) {
            if(!player.ragdoll) {
                // In fever, a full CoinMaxLength line is placed FrontDepthThreshold ahead of the
                // player every 40 units of travel. The first line comes after CoinFeverDistance,
                // which is set on a telolet success.
                if((player.willFever || player.fever) && !player.willFeverEnded) {
                    feverNextCoin -= player.body.velocity.z * Time.fixedDeltaTime;
                    if(feverNextCoin <= 0f) {
                        float x = feverCoinPath * Global.RoadPathWidth;
                        for(int i = 0; i < Global.CoinMaxLength; i++) {
                            Coin coin = coinController.NewRandom();
                            coin.Recycle(this);
                            coin.transform.position = new Vector3(x, Global.CoinPositionY, player.transform.position.z + Global.FrontDepthThreshold + i * Global.CoinDistance);
                        }
                        feverNextCoin = 40f;
                        // The lane bounces between the path limits. For example, with limits -1
                        // and 1, starting at 0 and moving right, the lines go 0, 1, 0, -1, 0, 1.
                        if(feverCoinPath <= Global.RoadPathMin) {
                            feverCoinPathDirection = 1;
                        } else if(feverCoinPath >= Global.RoadPathMax) {
                            feverCoinPathDirection = -1;
                        }
                        feverCoinPath += feverCoinPathDirection;
                    }
                } else if(!feverBar.isCompleted || !player.isInvincible) {
                    nextCoin -= Time.fixedDeltaTime * (Global.CoinPlayerVelocityFactor * player.body.velocity.z);
                    if(nextCoin <= 0f) {
                        var path = UnityEngine.Random.Range(Global.RoadPathMin, Global.RoadPathMax + 1);
                        float x = path * Global.RoadPathWidth;
                        // The loop bound is re-rolled on every check. The line therefore holds at
                        // least CoinMinLength coins, ends at the first index a fresh roll does not
                        // exceed, and never reaches CoinMaxLength coins.
                        for(int i = 0; i < UnityEngine.Random.Range(Global.CoinMinLength, Global.CoinMaxLength); i++) {
                            Coin coin = coinController.NewRandom();
                            coin.Recycle(this);
                            // The coins start at the generated road end and run forward,
                            // CoinDistance apart.
                            coin.transform.position = new Vector3(x, Global.CoinPositionY, depth - playerRealDepth + i * Global.CoinDistance);
                        }
                        nextCoin = UnityEngine.Random.Range(Global.CoinMinTime, Global.CoinMaxTime);
                    }
                }
            }
            {
                // Coins are recycled sooner than other objects, once they fall
                // ShortBackDepthThreshold behind.
                int i = 0;
                while(i < coinController.count) {
                    Coin coin = coinController.Get(i);
                    if(player.transform.position.z - coin.transform.position.z > Global.ShortBackDepthThreshold) {
                        coinController.Recycle(coin);
                    } else {
                        i++;
                    }
                }
            }
        }

        /// <summary>
        /// Alerts are returned to their pool once their game object is inactive. Distance plays no
        /// part here.
        /// </summary>
        void UpdateAlert() {
            {
                int i = 0;
                while(i < alertController.count) {
                    Alert alert = alertController.Get(i);
                    if(!alert.gameObject.activeSelf) {
                        alertController.Recycle(alert);
                    } else {
                        i++;
                    }
                }
            }
        }

        /// <summary>
        /// Popups are scanned the same way as alerts: any inactive popup goes back to its pool.
        /// </summary>
        void UpdatePopupCoin() {
            {
                int i = 0;
                while(i < popupCoinController.count) {
                    PopupCoin popupCoin = popupCoinController.Get(i);
                    if(!popupCoin.gameObject.activeSelf) {
                        popupCoinController.Recycle(popupCoin);
                    } else {
                        i++;
                    }
                }
            }
        }

        /// <summary>
        /// Takes a projector of the given id from its pool and passes target and size to its
        /// Recycle.
        /// </summary>
        void CreateShadowProjector(string id, Transform target, float size) {
            ShadowProjector sp = shadowProjectorController.New(id);
            sp.Recycle(target, size);
        }

        /// <summary>
        /// Projectors return to their pool once inactive, with the same scan as alerts and popups.
        /// </summary>
        void UpdateShadowProjectors() {
            {
                int i = 0;
                while(i < shadowProjectorController.count) {
                    ShadowProjector shadowProjector = shadowProjectorController.Get(i);
                    if(!shadowProjector.gameObject.activeSelf) {
                        shadowProjectorController.Recycle(shadowProjector);
                    } else {
                        i++;
                    }
                }
            }
        }

        void UpdateUI() {
            // Speed shows forward velocity rounded and floored at zero, so reversing displays 0.
            textSpeed.text = Mathf.Max(0, Mathf.RoundToInt(player.body.velocity.z)).ToString();
            textScore.text = gameResult.score.ToString();
            // Exactly one of the mute and unmute buttons is visible, matching the audio manager's
            // state.
            buttonMute.gameObject.SetActive(!Five.Audio.AudioManager.instance.IsMute());
            buttonUnmute.gameObject.SetActive(!buttonMute.gameObject.activeSelf);
        }

        void UpdateInputs() {
            if(!started) {
                return;
            }

            float deltaX;
            float deltaY;
            float threshold = Global.InputSwipeThreshold;
            // Only a press and release pair is read. The press position is kept in mousePosition
            // until the release.
            if(Input.GetMouseButtonDown(0)) {
                mousePosition = Input.mousePosition;
            } else if(Input.GetMouseButtonUp(0)) {
                // Pixel distances are divided by Screen.dpi, so InputSwipeThreshold is in inches
                // and acts the same across screen densities.
                deltaX = Mathf.Abs((Input.mousePosition.x - mousePosition.x) / Screen.dpi);
                deltaY = Mathf.Abs((Input.mousePosition.y - mousePosition.y) / Screen.dpi);
                // The larger axis decides: vertical swipes accelerate or brake, and horizontal
                // swipes change lane. Equal distances count as horizontal, and swipes shorter than
                // the threshold do nothing.
                if(deltaY > deltaX) {
                    if(deltaY >= threshold) {
                        if(Input.mousePosition.y > mousePosition.y) {
                            player.Accelerate();
                        } else {
                            player.Brake();
                        }
                    }
                } else {
                    if(deltaX >= threshold) {
                        if(Input.mousePosition.x > mousePosition.x) {
                            player.MoveRight();
                        } else {
                            player.MoveLeft();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The level is rounded real distance divided by PlayerDifficultyLevelScoreFactor using
        /// integer division. For example, a factor of 500 and real z 1234 give level 2.
        /// </summary>
        void UpdateDifficultyLevel() {
            float resetDepth = depthResetCounter * Global.PlayerMaxDepth;
            float positionZ = player.transform.position.z + resetDepth;
            difficultyLevel = Mathf.RoundToInt(positionZ) / Global.PlayerDifficultyLevelScoreFactor;
        }

        private void UpdateFever() {
            // While the fever text is still hidden, each frame rebinds its animator, holds it at
            // speed 0 and asks for the fever music.
            if(player.fever) {
                if(!feverText.gameObject.activeSelf) {
                    feverText.animator.Rebind();
                    feverText.animator.speed = 0f;
                    Five.Audio.AudioManager.instance.PlayMusic(bgmFever);
                }
                // The bar shows remaining fever as a fraction of PlayerFeverInvincibleDuration.
                feverBar.value = player.feverDuration / Global.PlayerFeverInvincibleDuration;
                feverAmbientDuration -= Time.deltaTime;
                if(feverAmbientDuration <= 0f) {
                    feverText.gameObject.SetActive(true);
                    feverText.animator.speed = 1f;
                    // Adding rather than assigning keeps the overshoot, so the countdown keeps a
                    // steady period.
                    feverAmbientDuration += Global.FeverAmbientDuration;
                }
                // The telolet and obstacle timers are re-rolled every frame during fever and its
                // lead-in, so both start a fresh interval when fever ends.
                nextTelolet = UnityEngine.Random.Range(Global.TeloletMinTime, Global.TeloletMaxTime);
                nextObstacleSpawn = UnityEngine.Random.Range(Global.ObstacleSpawnMinTime, Global.ObstacleSpawnMaxTime);
            } else if(player.willFever) {
                // The lead-in sets the delay before the fever text first shows.
                feverAmbientDuration = Global.PlayerFeverEnterDuration;
                nextTelolet = UnityEngine.Random.Range(Global.TeloletMinTime, Global.TeloletMaxTime);
                nextObstacleSpawn = UnityEngine.Random.Range(Global.ObstacleSpawnMinTime, Global.ObstacleSpawnMaxTime);
            } else if(feverText.gameObject.activeSelf) {
                feverText.gameObject.SetActive(false);
                Five.Audio.AudioManager.instance.PlayMusic(bgm);
            }
        }

        void Start() {
            // Normal music starts with the game. UpdateFever later switches between it and
            // bgmFever.
            Five.Audio.AudioManager.instance.PlayMusic(bgm);
            Analytics.instance.LogScreen("Game");
        }

        /// <summary>
        /// Per-frame work: pool scans for inactive alerts and popups, road bend easing, input,
        /// difficulty and fever visuals.
        /// </summary>
        void Update() {
            UpdateAlert();
            UpdatePopupCoin();
            UpdateRoadState();
            UpdateInputs();
            UpdateDifficultyLevel();
            UpdateFever();
        }

        /// <summary>
        /// Text is refreshed after all Update calls, so it shows this frame's values.
        /// </summary>
        void LateUpdate() {
            UpdateUI();
        }

        void FixedUpdate() {
            // The offset is taken before wrapping, so every spawner and cleanup in this step works
            // in the same local frame.
            float resetDepth = depthResetCounter * Global.PlayerMaxDepth;
            float positionZ = player.transform.position.z + resetDepth;
            UpdateTheme();
            UpdateRoads(resetDepth, positionZ);
            UpdatePropsCleanup();
            UpdateVehicles(resetDepth);
            UpdateObstacles(resetDepth);
            UpdateCharacters();
            UpdateTelolet(resetDepth);
            UpdateCoin(resetDepth);
            UpdateShadowProjectors();
            // Once the bus passes PlayerMaxDepth, it is moved back by that amount, and the camera,
            // each pool, the fever trail and each theme get ResetZ. Incrementing the counter keeps
            // real distance continuous, and the loop covers a step that overshoots more than once.
            while(player.transform.position.z > Global.PlayerMaxDepth) {
                player.transform.position = new Vector3(player.transform.position.x, player.transform.position.y, player.transform.position.z - Global.PlayerMaxDepth);
                playerCamera.ResetZ();
                vehicleController.ResetZ();
                obstacleController.ResetZ();
                charController.ResetZ();
                teloletController.ResetZ();
                coinController.ResetZ();
                alertController.ResetZ();
                popupCoinController.ResetZ();
                shadowProjectorController.ResetZ();
                feverTrail.ResetZ();
                foreach(Theme theme in themes) {
                    theme.ResetZ();
                }
                depthResetCounter++;
            }
        }

        /// <summary>
        /// Overload that emits smoke at the transform's position.
        /// </summary>
        public void EmitSmoke(Transform transform, int count = 1) {
            EmitSmoke(transform.position, count);
        }

        /// <summary>
        /// Smoke is skipped beyond Global.ParticleDistance from the player. Otherwise the shared
        /// particle system is moved to the point and emits one particle.
        /// </summary>
        public void EmitSmoke(Vector3 position, int count) {
            if(Vector3.Distance(position, player.transform.position) < Global.ParticleDistance) {
                smoke.transform.position = position;
                smoke.Emit(1);
            }
        }

        /// <summary>
        /// Overload that emits crash smoke at the transform's position.
        /// </summary>
        public void EmitCrashSmoke(Transform transform) {
            EmitCrashSmoke(transform.position);
        }

        /// <summary>
        /// Same distance rule as EmitSmoke, using the crash smoke system.
        /// </summary>
        public void EmitCrashSmoke(Vector3 position) {
            if(Vector3.Distance(position, player.transform.position) < Global.ParticleDistance) {
                crashSmoke.transform.position = position;
                crashSmoke.Emit(1);
            }
        }

        public void EnterTelolet(TeloletArea area) {
            // Ignored while a challenge is already open, so overlapping areas start only one.
            if(panelTelolet.gameObject.activeSelf) {
                return;
            }
            // Challenge length grows by one per successful telolet, from TeloletMinChallenge up to
            // TeloletMaxChallenge. For example, with 3 and 8 and two successes, the list has five
            // entries.
            float valueLevel = Mathf.Min(Global.TeloletMaxChallenge, Global.TeloletMinChallenge + gameResult.telolets.Decrypt());
            List<int> list = new List<int>();
            for(int i = 0; i < valueLevel; i++) {
                // Each entry is an integer from 0 to 3.
                list.Add(UnityEngine.Random.Range(0, 4));
            }
            panelTelolet.gameObject.SetActive(true);
            panelTelolet.SetContent(area, list);
        }

        /// <summary>
        /// Hides the telolet panel.
        /// </summary>
        public void ExitTelolet() {
            panelTelolet.gameObject.SetActive(false);
        }

        void OnTeloletFinished(bool success) {
            if(success) {
                gameResult.telolets.Add(1);
                player.audioSource.PlayOneShot(player.data.soundTelolet);
                feverBar.Add();
                // Arms the fever coin pattern: a random lane, a random direction, and the first
                // line after CoinFeverDistance.
                feverCoinPath = UnityEngine.Random.Range(Global.RoadPathMin, Global.RoadPathMax + 1);
                feverCoinPathDirection = UnityEngine.Random.Range(0, 2) == 0 ? 1 : -1;
                feverNextCoin = Global.CoinFeverDistance;
                // The tutorial appears after the first success ever, and the flag prevents repeats
                // in this game.
                if(!tutorialTeloletShown) {
                    ShowTutorial();
                    tutorialTeloletShown = true;
                }
            } else {
                // A failure removes invincibility, plays the fail sound and is counted separately
                // from successes.
                player.CancelInvincible();
                player.audioSource.PlayOneShot(player.soundTeloletFailed);
                gameResult.failedTelolets.Add(1);
            }
        }

        /// <summary>
        /// Stores the duration in milliseconds, so 1.25 seconds adds 1250. It shows this panel and
        /// hides the other two, so only one action panel is visible.
        /// </summary>
        public void UpdateAirTime(float delta) {
            gameResult.airTime.Add(Mathf.RoundToInt(delta * 1000f));
            panelActionAirTime.Show();
            panelActionAirTime.UpdateContent(delta);
            panelActionSideWheelie.Hide();
            panelAction1000pts.Hide();
        }

        /// <summary>
        /// Works like UpdateAirTime but for side wheelies, with the same millisecond rounding and
        /// panel swap.
        /// </summary>
        public void UpdateSideWheelie(float delta) {
            gameResult.sideWheelie.Add(Mathf.RoundToInt(delta * 1000f));
            panelActionSideWheelie.Show();
            panelActionSideWheelie.UpdateContent(delta);
            panelActionAirTime.Hide();
            panelAction1000pts.Hide();
        }

        /// <summary>
        /// UpdateRoads calls this once for each 1000 units of real distance. It adds
        /// Player1000ptsBonus coins, shows the bonus panel over the others and pops a PopupCoin20
        /// popup.
        /// </summary>
        public void CollectCoin1000ptsBonus() {
            Five.Audio.AudioManager.instance.PlayClip(soundCoin20);
            gameResult.coins.Add(Global.Player1000ptsBonus);
            panelAction1000pts.Show();
            panelActionAirTime.Hide();
            panelActionSideWheelie.Hide();
            textCoin.text = gameResult.coins.ToString();
            ShowPopupCoin(Global.PopupCoin20, Global.PopupCoinDuration20);
        }

        /// <summary>
        /// A single coin pickup plays the sound, adds one coin, updates the label and pops a
        /// PopupCoin1 popup.
        /// </summary>
        public void CollectCoin() {
            Five.Audio.AudioManager.instance.PlayClip(soundCoin);
            gameResult.coins.Add(1);
            textCoin.text = gameResult.coins.ToString();
            ShowPopupCoin(Global.PopupCoin1, Global.PopupCoinDuration1);
        }

        /// <summary>
        /// Takes a popup of the given id from its pool. UpdatePopupCoin returns it once its object
        /// is inactive.
        /// </summary>
        public void ShowPopupCoin(string id, float duration) {
            PopupCoin popupCoin = popupCoinController.New(id);
            popupCoin.Recycle(this, duration);
        }

        /// <summary>
        /// Takes an alert from the pool and binds it to the vehicle. UpdateAlert recycles it once
        /// the alert is inactive.
        /// </summary>
        public void ShowAlert(Vehicle vehicle) {
            Alert alert = alertController.NewRandom();
            alert.Recycle(this);
            alert.SetVehicle(vehicle);
        }

        /// <summary>
        /// Freezes time and saves the flag immediately, so the tutorial counts as seen even if the
        /// game ends while it is open.
        /// </summary>
        public void ShowTutorial() {
            windowTutorialTelolet.gameObject.SetActive(true);
            SecurePlayerPrefs.SetBool("tutorialTelolet", true);
            Time.timeScale = 0f;
        }

        /// <summary>
        /// Hides the window and restores normal time.
        /// </summary>
        public void HideTutorial() {
            windowTutorialTelolet.gameObject.SetActive(false);
            Time.timeScale = 1f;
        }

        /// <summary>
        /// Stops time through timeScale. A repeat call, or a call while the tutorial is open, does
        /// nothing.
        /// </summary>
        public void Pause() {
            if(isPaused) {
                return;
            }
            Time.timeScale = 0f;
            pause.gameObject.SetActive(true);
        }

        /// <summary>
        /// Restores time and hides the menu, but only while isPaused holds.
        /// </summary>
        public void Unpause() {
            if(!isPaused) {
                return;
            }
            Time.timeScale = 1f;
            pause.gameObject.SetActive(false);
        }

        /// <summary>
        /// When the app goes to the background, the game pauses unless a scene load is showing, an
        /// ad is playing or the bus has crashed.
        /// </summary>
        void OnApplicationPause(bool paused) {
            if(paused && !UI.SceneLoader.instance.gameObject.activeSelf && !AdsManager.instance.isWatching && !player.ragdoll) {
                Pause();
            }
        }

        public void Mute() {
            Five.Audio.AudioManager.instance.Mute();
        }

        public void Unmute() {
            Five.Audio.AudioManager.instance.Unmute();
        }

        /// <summary>
        /// Opens the revive window and returns true only on the first call. Later calls return
        /// false.
        /// </summary>
        public bool AskRevive() {
            if(reviveAsked) {
                return false;
            }
            windowRevive.gameObject.SetActive(true);
            reviveAsked = true;
            return true;
        }

        /// <summary>
        /// Stops play, empties the active vehicles, obstacles, characters, telolet areas, coins and
        /// alerts, revives the player and restarts the starting lights. Popups and shadow
        /// projectors are left to their own scans.
        /// </summary>
        public void Revive() {
            started = false;
            vehicleController.ClearActives();
            obstacleController.ClearActives();
            charController.ClearActives();
            teloletController.ClearActives();
            coinController.ClearActives();
            alertController.ClearActives();
            player.Revive();
            startingLights.gameObject.SetActive(true);
            startingLights.Recycle();
        }

        /// <summary>
        /// Hands the final gameResult to Global.instance.GameFinish.
        /// </summary>
        public void Quit() {
            Global.instance.GameFinish(gameResult);
        }

    }

}
