/*
 * Each physics step, makes this object track the world x of the object named "Paddle(Clone)",
 * which is searched for by name until it is found. Rotation mode turns the object about z in
 * proportion to the paddle's x. Position mode eases the object's local x toward the paddle's x,
 * clamped to a range. reverseDirection flips only the rotation.
 */
using System;
using UnityEngine;

namespace Calnetra
{
    public class BrickPaddleFollow : MonoBehaviour
    {
        [SerializeField] private float positionSpeed = 60;
        [SerializeField] private float positionMin = -2.61f;
        [SerializeField] private float positionMax = 2.61f;
        [SerializeField] private float positionAcceleration = 10;

        [SerializeField] private float rotationAmount = 90; 

        [SerializeField] FollowType followType;

        [SerializeField] private bool reverseDirection;

        private GameObject paddle;

        private int reverseRotationDirection;

        private void FixedUpdate()
        {
            if (paddle == null) paddle = GameObject.Find("Paddle(Clone)");

            if(paddle != null)
            {
                reverseRotationDirection = reverseDirection ? -1 : 1;

                if (followType == FollowType.rotation)
                {
                    // Example: a paddle at x = 1.57 with rotationAmount 90 gives 1.57 × 90 / 3.14
                    // = 45 degrees, or -45 when reversed.
                    transform.localRotation = Quaternion.Euler(0, 0, paddle.transform.position.x * (rotationAmount / 3.14f) * reverseRotationDirection);
                }
                else if(followType == FollowType.position)
                {
                    // The target is the paddle position turned by this object's rotation, with its
                    // x clamped to the min and max. MoveTowards caps each step at positionSpeed ×
                    // deltaTime, and Lerp then covers only positionAcceleration × deltaTime of the
                    // remaining gap.
                    transform.localPosition = Vector3.Lerp(
                        transform.localPosition,
                        new Vector3
                        (
                            Mathf.MoveTowards(
                                transform.localPosition.x,
                                Mathf.Clamp((transform.rotation * paddle.transform.position).x, positionMin, positionMax),
                                positionSpeed * Time.deltaTime
                            ),
                        transform.localPosition.y,
                        transform.localPosition.z
                        ),
                        positionAcceleration * Time.deltaTime
                    );
                }
            }
        }

        /// <summary>
        /// Each lowercase name shares its value with the capitalized one, so either name compares
        /// equal to the stored setting.
        /// </summary>
        private enum FollowType
        {
            [Obsolete("Use \"Position'")] position = 0, [Obsolete("Use \"Rotation'")] rotation = 1,
            Position = 0, Rotation = 1
        }
    }
}
