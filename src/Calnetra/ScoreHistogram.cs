/*
 * Draws a line chart of up to 20 historical average scores each time it is enabled. Rebuild
 * destroys the previous points and lines and reads timestamp and score pairs from
 * PlayFabStatManager. It keeps the pairs where both values are positive, in timestamp order, lays
 * them out across dataPointArea, joins neighbours with line objects and links their Selectable
 * navigation left and right.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Calnetra
{
    public class ScoreHistogram : MonoBehaviour
    {
        [SerializeField]
        private HistogramPoint dataPointTemplate;

        [SerializeField]
        private GameObject lineTemplate;

        [SerializeField]
        private RectTransform dataPointArea;

        private List<HistogramPoint> currentInstances = new List<HistogramPoint>();
        private List<GameObject> linePivots = new List<GameObject>();

        private void OnEnable()
        {
            Rebuild();
        }

        private void Rebuild()
        {
            foreach (HistogramPoint currentInstance in currentInstances)
            {
                Destroy(currentInstance.gameObject);
            }
            currentInstances.Clear();

            foreach (GameObject linePivot in linePivots)
            {
                Destroy(linePivot);
            }
            linePivots.Clear();

            int minScore = int.MaxValue;
            int maxScore = int.MinValue;

            for (int i = 0; i < 20; i++)
            {
                // Slot i's timestamp and score come from the TrackedStat values offset by i from
                // the first historical entry.
                int scoreTime = PlayFabStatManager.GetStatValue(TrackedStat.AverageScoreHistoricalTimeStamp + i);
                int score = PlayFabStatManager.GetStatValue(TrackedStat.AverageScoreHistorical + i);
                if (scoreTime > 0 && score > 0)
                {
                    HistogramPoint newDataPoint = Instantiate(dataPointTemplate);
                    newDataPoint.TimeStamp = scoreTime;
                    newDataPoint.Score = score;

                    // Insertion keeps the list sorted by timestamp, oldest first; a new point goes
                    // before any existing point with an equal timestamp.
                    int index = 0;
                    for (; index < currentInstances.Count; index++)
                    {
                        if (currentInstances[index].TimeStamp >= scoreTime)
                        {
                            break;
                        }
                    }

                    currentInstances.Insert(index, newDataPoint);

                    if (score > maxScore)
                    {
                        maxScore = score;
                    }

                    if (score < minScore)
                    {
                        minScore = score;
                    }
                }
            }

            for (int i = 0; i < currentInstances.Count; i++)
            {
                HistogramPoint targetDataPoint = currentInstances[i];
                targetDataPoint.transform.SetParent(transform);
                targetDataPoint.gameObject.SetActive(true);
                targetDataPoint.transform.localScale = Vector3.one;


                Navigation targetNavigation = targetDataPoint.TargetSelectable.navigation;
                if (currentInstances.Count == 1)
                {
                    // A single point is centred and given relative position (0, 0), skipping the
                    // spread calculation.
                    targetDataPoint.GetComponent<RectTransform>().anchoredPosition3D = dataPointArea.rect.center;
                    targetDataPoint.SetPosition(new Vector2(0, 0));
                }
                else
                {
                    float areaFullHeight = dataPointArea.rect.height;

                    // When all scores are equal this float division gives infinity, but the
                    // conditional below then uses half the height instead.
                    float heightMultiplier = areaFullHeight / (maxScore - minScore);
                    float yMin = dataPointArea.rect.yMin;
                    // Example: height 200 and scores from 100 to 300 give a multiplier of 1, so a
                    // score of 200 sits 100 above yMin, halfway up.
                    float offset = maxScore > minScore ? heightMultiplier * (targetDataPoint.Score - minScore) : areaFullHeight * 0.5f;
                    float finalY = yMin + offset;

                    // Spacing is always one nineteenth of the width, as if all 20 slots were
                    // filled, and fewer points are centred as a group: width 380 and 5 points give
                    // spacing 20, spread 80 and x offsets -40, -20, 0, 20, 40 from the centre.
                    float xWidth = dataPointArea.rect.width / (20 - 1);

                    float fullPointWidth = xWidth * (currentInstances.Count - 1);
                    float xStart = dataPointArea.rect.center.x - fullPointWidth * 0.5f;
                    float finalX = xStart + xWidth * i;

                    targetDataPoint.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(finalX, finalY, 0.0f);
                    // When the area's rect is centred on its origin, xStart and yMin are negative
                    // and these ratios run from -1 at the left or bottom to 1 at the right or top.
                    targetDataPoint.SetPosition(new Vector2(finalX / -xStart, finalY / -yMin));
                }

                if (i > 0)
                {
                    GameObject lineObject = Instantiate(lineTemplate);
                    linePivots.Add(lineObject);

                    // The line is placed at the world midpoint of this point and the previous one
                    // before parenting, and SetParent keeps that world position by default.
                    lineObject.transform.position = (currentInstances[i].transform.position + currentInstances[i - 1].transform.position) * 0.5f;
                    lineObject.transform.SetParent(transform);
                    lineObject.SetActive(true);


                    Vector3 direction = currentInstances[i - 1].transform.position - currentInstances[i].transform.position;

                    // LookRotation with direction as the up vector turns the line's local up axis
                    // toward the previous point, so the height set below from the distance spans
                    // the gap.
                    lineObject.transform.rotation = Quaternion.LookRotation(Vector3.forward, direction);
                    lineObject.transform.localScale = Vector3.one;

                    var lineRect = lineObject.GetComponent<RectTransform>();

                    lineRect.sizeDelta = new Vector2(lineRect.sizeDelta.x, direction.magnitude * 22.2f);

                    // Navigation is a struct copy, so the left and right links take effect only
                    // when it is assigned back at the end of the iteration.
                    targetNavigation.selectOnLeft = currentInstances[i - 1].TargetSelectable;
                }

                if (i < currentInstances.Count - 1)
                {
                    targetNavigation.selectOnRight = currentInstances[i + 1].TargetSelectable;
                }

                targetDataPoint.TargetSelectable.navigation = targetNavigation;
            }

        }
    }
}
