/*
 * Asset holding the bus catalogue, each entry with its model, horn clip, upgrade stats and unlock
 * terms, plus a lookup by id.
 */
using UnityEngine;

namespace Telolet {
    public class ShopData : ScriptableObject {
        [System.Serializable]
        public struct Bus {
            public string id;
            public string name;
            public Transform prefab;
            public AudioClip soundTelolet;
            public int engine;
            public int maxEngine;
            public int steering;
            public int maxSteering;
            public int suspension;
            public int maxSuspension;
            public int chasis;
            public int maxChasis;

            public int price;
            public string iapId;
            public bool shareToUnlock;
        }

        public Bus[] bus;
        public string[] busList;

        /// <summary>
        /// Linear search by id; an unknown id falls back to the first entry, so the array must not
        /// be empty. Bus is a struct, so callers get a copy and edits don't reach the asset.
        /// </summary>
        public Bus GetBus(string id) {
            foreach (Bus entry in bus) {
                if (entry.id == id) {
                    return entry;
                }
            }

            return bus[0];
        }
    }
}
