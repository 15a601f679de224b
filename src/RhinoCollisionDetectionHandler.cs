/*
 * Reports rhino charge collisions to the charge action through HitRegisteredAction, passing a push
 * direction and the hit object's health. Friendly objects with a HealthHandler take DamageAmount.
 * Players count as a reported hit, while other friendlies receive an impulse and no report.
 * Objects without a HealthHandler count as a wall hit when they sit under a LevelPiece and pass
 * the name and tag filters; they are reported with a zero direction.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

[RequireComponent(typeof(Rigidbody))]
public class RhinoCollisionDetectionHandler : MonoBehaviour
{
    public Action<Vector3,float> HitRegisteredAction;
    public float DamageAmount = 20f;
    private Rigidbody RB;
    private Vector3 ChargeCollisionVector = Vector3.zero;
    DifficultyManager DiffManager;

    void Start()
    {
        RB = GetComponent<Rigidbody>();
        DiffManager = GameData.Instance.GetDifficultyManager();
    }

    
    void Update()
    {
        
    }

    void OnCollisionEnter(Collision other)
    {
        HealthHandler target = other.gameObject.GetComponent<HealthHandler>();
        bool isHit = false;

        if(target != null)
        {

            if(target.type == HealthType.TYPE_FRIENDLY)
            {
                // Unit vector from the rhino to the struck object, later used as the player's
                // recoil direction.
                ChargeCollisionVector = (other.gameObject.transform.position - gameObject.transform.position).normalized;
                if(!LevelController.Instance.getPlayers().Contains(other.gameObject) )
                {
                   
                    Rigidbody OtherRB = target.gameObject.GetComponent<Rigidbody>();
                    if(OtherRB != null)
                    {
                        // Impulse of 200 along the unit direction, applied only to non-player
                        // friendlies.
                        OtherRB.AddForce(ChargeCollisionVector * 200,ForceMode.Impulse);
                         
                    }
                    
                }
                else
                {
                    isHit = true;
                }
                // Damage is applied to every friendly, player or not.
                target.getHit(Vector3.zero,DamageAmount,DamageType.TYPE_DEFAULT,this.gameObject,false,string.Empty);
            }
        }
        else
        {
            List<string> ignoredWallPieces = new List<string>();
            ignoredWallPieces.Add("glacialis_plane2_mesh");
            ignoredWallPieces.Add("glacialis_CornerSmall");
            ignoredWallPieces.Add("glacialis_CornerSmall(Clone)");

            LevelPiece levelPiece = other.gameObject.GetComponentInParent<LevelPiece>();
            if(levelPiece != null && !ignoredWallPieces.Contains(other.gameObject.name) && !other.gameObject.tag.Equals("Bullet"))
            {
                // Names containing glacialis_Wallpiece count even when tagged as floor; anything
                // else counts only if its tag lacks "Floor".
                if(other.gameObject.name.Contains("glacialis_Wallpiece") ||  !other.gameObject.tag.Contains("Floor"))
                {
                    for(int i = 0;i < ignoredWallPieces.Count;i++)
                    {
                        if(other.gameObject.name.Contains(ignoredWallPieces[i]))
                        {
                            return;
                        }
                    }

                    isHit = true;
                    ChargeCollisionVector = Vector3.zero;
                }
            }
        }
        if(isHit && HitRegisteredAction != null)
        {
            // Walls pass negative infinity as health, so the receiver applies no recoil.
            HitRegisteredAction(ChargeCollisionVector,target != null ? target.getHealth() : float.NegativeInfinity);
        }
        
       
    }
}
