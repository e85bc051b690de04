/*
 * Brick settings asset. It holds prefabs shared by every brick (bounce effect, points drop, the
 * object left when phased out) and, for each brick type, the prefabs spawned when a brick of that
 * type is destroyed by a ball or by an explosion. Brick reads GeneralBrickData directly and asks
 * GetBrickTypeSpecificData for the entry matching its current type.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using UnityEngine.Serialization;

namespace Calnetra
{
    [CreateAssetMenu(fileName = "Brick Data", menuName = "Calnetra/Brick Data")]
    public class BrickData : ScriptableObject
    {
        [SerializeField] GeneralData generalBrickData; public GeneralData GeneralBrickData { get { return generalBrickData; } }
        [SerializeField] List<TypeSpecificData> typeSpecificBrickData;

        /// <summary>
        /// Linear search that returns the first entry with a matching type. If two entries share a
        /// type, the later one is never returned. If no entry matches, it returns null.
        /// </summary>
        public TypeSpecificData GetBrickTypeSpecificData(Brick.BrickType brickType)
        {
            foreach(TypeSpecificData data in typeSpecificBrickData)
            {
                if(data.BrickType == brickType)
                {
                    return data;
                }
            }

            return null;
        }

        [Serializable]
        public class GeneralData
        {
            /// <summary>
            /// Spawned by Brick when a Ball collides with it. When it is null, no bounce effect is
            /// made.
            /// </summary>
            [SerializeField] GameObject createdOnBounce; public GameObject CreatedOnBounce { get { return createdOnBounce; } }
            /// <summary>
            /// Instantiated a random number of times in Brick.Break, from zero up to the number of
            /// hits taken.
            /// </summary>
            [SerializeField] GameObject pointsDropPrefab; public GameObject PointsDropPrefab { get { return pointsDropPrefab; } }
            /// <summary>
            /// Withdrawn from the pool by Brick.PhaseOut after the brick itself is pooled. When it
            /// is null, nothing is spawned.
            /// </summary>
            [SerializeField] GameObject createdOnRemove; public GameObject CreatedOnRemove { get { return createdOnRemove; } }
        }

        [Serializable]
        public class TypeSpecificData
        {
            [SerializeField] Brick.BrickType brickType; public Brick.BrickType BrickType { get { return brickType; } }
            /// <summary>
            /// FormerlySerializedAs keeps asset data saved under the old field name.
            /// The read-only views wrap the lists as they are when read, so the lists that Unity
            /// deserializes in place of the ones made at construction show up.
            /// </summary>
            [SerializeField, FormerlySerializedAs("createdOnDestruction")] List<GameObject> createdOnBallDestruction = new List<GameObject>(); public ReadOnlyCollection<GameObject> CreatedOnBallDestruction { get { return createdOnBallDestruction.AsReadOnly(); } }
            [SerializeField] List<GameObject> createdOnExplosiveDestruction = new List<GameObject>(); public ReadOnlyCollection<GameObject> CreatedOnExplosiveDestruction { get { return createdOnExplosiveDestruction.AsReadOnly(); } }
        }
    }
}
