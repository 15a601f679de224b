/*
 * Builds the outline of a regular polygon from pooled projectiles around a point. One bullet is
 * placed at each corner, then each edge is filled with evenly spaced bullets toward the next
 * corner, wrapping from the last corner to the first. The returned list holds each corner followed
 * by that side's edge bullets.
 */
using System.Collections.Generic;
using UnityEngine;

public class BulletPatternsGenerator
{
    public static List<GameObject> GenerateRegularPolygonBulletsPattern(Vector3 position, float patternRadius, int patternSidesCount, int patternBulletsCount, float startingAngle, PoolIds projectileId)
    {
        GameObject[] bullets = new GameObject[patternSidesCount];
        for (int i = 0; i < bullets.Length; i++)
        {
            // Corner i sits at 360/sides*i + startingAngle degrees; with 4 sides and a start of 0,
            // that gives 0, 90, 180 and 270.
            Vector3 angle = Quaternion.AngleAxis((360f / patternSidesCount) * i + startingAngle, Vector3.up) * Vector3.forward;
            bullets[i] = ListConfig<PoolSpecs, PoolIds>.getFromPool(projectileId);

            Vector3 pos = position + angle * patternRadius;
            // Corners are flattened to height 0.5, and the edge bullets lerp between corners, so
            // they share that height.
            pos.y = 0.5f;
            bullets[i].transform.position = pos;
        }

        List<GameObject> bulletsPattern = new List<GameObject>();
        for (int i = 0; i < bullets.Length; i++)
        {
            bulletsPattern.Add(bullets[i]);
            int nextBulletIndex = (i + 1) % patternSidesCount;
            // With patternBulletsCount 3, two extra bullets go at 1/3 and 2/3 along each edge, so
            // each side contributes 3 bullets counting its starting corner.
            for (int j = 0; j < patternBulletsCount - 1; j++)
            {
                Vector3 bulletPosition = Vector3.Lerp(bullets[i].transform.position, bullets[nextBulletIndex].transform.position, (float)(j + 1) / (float)patternBulletsCount);
                GameObject bullet = ListConfig<PoolSpecs, PoolIds>.getFromPool(projectileId);
                bullet.transform.position = bulletPosition;
                bulletsPattern.Add(bullet);
            }
        }
        return bulletsPattern;
    }
}
