/*
 * A theme pairs a ground colour with prefab descriptors for roads, trees, mountains and buildings,
 * and owns one object controller per kind built from them. The controllers are null until Init
 * runs, so the getters and ResetZ need Init first. Dispose releases all four and sets them back to
 * null, after which Init can build them again. Road recycling reads groundColor from the previous
 * and current theme to blend between them.
 */
using UnityEngine;
using System;

namespace Telolet {
    public class Theme : ScriptableObject {
        private ObjectController<Road> roadController;
        private ObjectController<PropTree> treeController;
        private ObjectController<PropMountain> mountainController;
        private ObjectController<PropBuilding> buildingController;

        /// <summary>
        /// Each descriptor kind gets its own concrete [Serializable] subclass so the arrays below
        /// can be serialized as plain fields.
        /// </summary>
        [Serializable]
        public class RoadDescriptor : ObjectDescriptor<Road> { }
        [Serializable]
        public class PropTreeDescriptor : ObjectDescriptor<PropTree> { }
        [Serializable]
        public class PropMountainDescriptor : ObjectDescriptor<PropMountain> { }
        [Serializable]
        public class PropBuildingDescriptor : ObjectDescriptor<PropBuilding> { }

        public string id = "new_theme";
        public Color groundColor;

        public RoadDescriptor[] roads;
        public PropTreeDescriptor[] trees;
        public PropMountainDescriptor[] mountains;
        public PropBuildingDescriptor[] buildings;

        public ObjectController<Road> GetRoadController() {
            return roadController;
        }
        public ObjectController<PropTree> GetTreeController() {
            return treeController;
        }
        public ObjectController<PropMountain> GetMountainController() {
            return mountainController;
        }
        public ObjectController<PropBuilding> GetBuildingController() {
            return buildingController;
        }

        /// <summary>
        /// Builds one controller per descriptor array, all parented under the same container;
        /// Dispose is what releases them.
        /// </summary>
        public void Init(Transform container) {
            roadController = new ObjectController<Road>(container, roads);
            treeController = new ObjectController<PropTree>(container, trees);
            mountainController = new ObjectController<PropMountain>(container, mountains);
            buildingController = new ObjectController<PropBuilding>(container, buildings);
        }

        /// <summary>
        /// Resets all four controllers together; this throws if Init has not run.
        /// </summary>
        public void ResetZ() {
            roadController.ResetZ();
            treeController.ResetZ();
            mountainController.ResetZ();
            buildingController.ResetZ();
        }

        public void Dispose() {
            // Only roadController is checked because all four are set and cleared together, so a
            // repeated Dispose is a no-op.
            if (roadController == null) {
                return;
            }

            roadController.Dispose();
            roadController = null;

            treeController.Dispose();
            treeController = null;

            mountainController.Dispose();
            mountainController = null;

            buildingController.Dispose();
            buildingController = null;
        }
    }
}
