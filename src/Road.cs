/*
 * Road segments repaint their ground strips when recycled, blending from the previous theme's
 * ground colour to the current one along the road, and reuse one material per blended colour
 * through a cache shared by every Road.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Telolet {
    public class Road : ControllableObject {
        public enum SpawnLocation { Left = 0, Right = 1 }

        public float length;
        public MeshRenderer[] leftGrounds;
        public MeshRenderer[] rightGrounds;
        public SpawnLocation[] treeSpawnLocations;
        public SpawnLocation[] mountainSpawnLocations;
        public SpawnLocation[] buildingSpawnLocations;

        public void Recycle(Theme previousTheme, Theme currentTheme) {
            Color previousColor = previousTheme.groundColor;
            Color currentColor = currentTheme.groundColor;

            for (int i = 0; i < leftGrounds.Length; i++) {
                // Strip i of n gets fraction i/n, so 4 strips sit at 0, 0.25, 0.5 and 0.75 of the
                // way; the last strip never reaches the full current colour.
                Color targetColor = Color.Lerp(previousColor, currentColor, (float)i / leftGrounds.Length);

                if (materials.ContainsKey(targetColor)) {
                    Material material = materials[targetColor];
                    leftGrounds[i].material = material;
                    rightGrounds[i].material = material;
                } else {
                    // On a cache miss the left strip's material is tinted, shared with the right
                    // strip and cached for later roads with the same colour.
                    leftGrounds[i].material.color = targetColor;
                    rightGrounds[i].material = leftGrounds[i].material;

                    materials.Add(targetColor, leftGrounds[i].material);
                }
            }
        }

        private static Dictionary<Color, Material> materials = new Dictionary<Color, Material>();
    }
}
