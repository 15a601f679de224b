/*
 * Runs a boss mortar volley. StartAction starts a coroutine on the level controller and turns the
 * mortar animation on. The animation then sends "MortarShot" events, which reach mortarShot
 * through AnimationEvent. Each event spawns a shell and a ground indicator and counts the shot.
 * Once the count reaches NumberOfShots, the coroutine turns the animation off and ends the action
 * half a second later.
 */
using UnityEngine;
using System.Collections;

[CreateAssetMenu(fileName = "NewBossAction", menuName = "Config/BossActions/MortarAreaAttack")]
public class MortarAreaAttack : BossAction
{
    /// <summary>
    /// Also sets the ring layout: every shot after the first is spread over NumberOfShots - 1 equal
    /// sectors.
    /// </summary>
    public int NumberOfShots = 5;

    private int currentShotNumber;

    private Coroutine mortarShotCoroutine;

    private Animator animator;
    private GameObject target;
    private Transform mortarBone;
    /// <summary>
    /// Aim point of shot zero, kept as the centre of every later shot in the volley.
    /// </summary>
    private Vector3 firstMortarTarget;

    public override void Initialize()
    {

    }

    public override void StartAction(GameObject parent, GameObject target = null)
    {
        this.animator = parent.GetComponent<Animator>();
        this.currentShotNumber = 0;
        this.target = target;

        // The bone is looked up once and reused on later starts.
        if (this.mortarBone == null)
        {
            this.mortarBone = parent.transform.FindDeepChild("WeaponArm3");
        }

        this.mortarShotCoroutine = LevelController.Instance.StartCoroutine(this.actionCoroutine(parent, target));
    }

    private IEnumerator actionCoroutine(GameObject parent, GameObject target = null)
    {
        animator.SetTrigger("ShootMortarOn");

        // Only animation events advance the count, so the volley lasts until the animation has
        // fired enough of them.
        while (this.currentShotNumber < this.NumberOfShots)
        {
            yield return new WaitForEndOfFrame();
        }

        animator.SetTrigger("ShootMortarOff");

        yield return new WaitForSeconds(0.5F);
        this.callActionEnded();
    }

    private void mortarShot()
    {
        GameObject newMortarShot = Instantiate(Resources.Load("Prefabs/Weapons/MortarShot"), this.mortarBone) as GameObject;
        GameObject newAreaAttackInticator = Instantiate(Resources.Load("Prefabs/Weapons/AreaAttackIndicator"), LevelController.Instance.transform) as GameObject;
        // The target is computed before the counter is incremented, so calculateMortarTarget sees
        // the index of the shot being fired.
        newAreaAttackInticator.transform.position = this.calculateMortarTarget();
        AudioManager.Instance.playSound(SoundIds.SOUND_ULTRA_BOSS_MORTAR_SHOT);
        this.currentShotNumber++;
    }

    private Vector3 calculateMortarTarget()
    {
        Vector3 position = Vector3.zero;

        // The first shot leads the target: its position plus speed times movement direction, plus
        // a random offset of 1 to 2 units in any horizontal direction.
        if (this.currentShotNumber == 0)
        {
            MovementHandler playerMovementHandler = this.target.GetComponent<MovementHandler>();
            Vector3 playerMoveVector = playerMovementHandler.speed * playerMovementHandler.getDirectionVector();
            float randomAngle = Random.Range(0f,360f);
            float randomMagnitude = Random.Range(1f,2f);
            Vector3 randomMoveVector = Quaternion.Euler(0,randomAngle,0)*Vector3.forward * randomMagnitude;
            Vector3 targetPosition = target.transform.position + playerMoveVector + randomMoveVector;
            position =targetPosition;
            this.firstMortarTarget = targetPosition;
        }
        else
        {
            float randomMagnitude = Random.Range(8f,11f);
            float anglePerStep = 360f/(this.NumberOfShots-1);
            // Example with 5 shots: each sector is 90 degrees, so shot 1 lands between -45 and 45
            // degrees, shot 2 between 45 and 135, and so on, each 8 to 11 units from the first
            // point.
            float randomAngle = Random.Range(-anglePerStep*0.5f,anglePerStep*0.5f)  + anglePerStep * (this.currentShotNumber-1);
            Vector3 direction = Quaternion.Euler(0,randomAngle,0)*Vector3.forward * randomMagnitude;
            position = this.firstMortarTarget + direction;
        }
        return position;
    }

    public override void AnimationEvent(string param)
    {

        if (param.Equals("MortarShot"))
        {
            this.mortarShot();
        }
    }

    public override void StopAction()
    {
        if (this.mortarShotCoroutine != null)
        {
            LevelController.Instance.StopCoroutine(this.mortarShotCoroutine);
        }
    }

}
