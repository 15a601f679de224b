/*
 * Splits an XP reward into ten sprites that fly from a source point to the top bar, each carrying
 * a share. AnimateXp first puts the top bar into delayed mode, then starts staggered flights; as
 * each sprite's transport handler completes, XpReachTarget passes its share to the top bar, which
 * advances the bar by that much.
 */
using UnityEngine;
using System.Collections;

public class XpToTopbarTransportHandler : MonoBehaviour
{

	public Vector3 TransportPositionOffset = Vector3.zero;
	public GameObject FlyingXpsPrefab;
	public Transform XpTransportTargetPosition;
	public Transform XpTransportSourcePosition;
	public float ZElementPositionStep = 0.0f; // Prevent overlapping sprites
	public bool AngleSwing = true;

	private int NumberXpOfElements = 10;
	private TopBarHandler TopBar;

	public void Awake()
	{
		TopBar = FindObjectOfType<TopBarHandler>().GetComponent<TopBarHandler>();
	}

	private void AnimateXps(int Amount)
	{
		// Example: 105 XP gives 10 per element and the last also takes the remaining 5, so the
		// shares sum to 105; below 10 XP the last element carries everything.
		int XpPerElements = (Amount / NumberXpOfElements);
		for (int i = 0; i < NumberXpOfElements; i++)
		{
			int XpForThisNumber = XpPerElements;
			Amount -= XpForThisNumber;

			if(i == NumberXpOfElements-1 && Amount > 0)
			{
				XpForThisNumber += Amount;
			}

			// Each sprite starts 0.1 s after the previous one, so the last leaves at 0.9 s.
			float delay = i * 10 / 100.0f;

			StartCoroutine(FlyXps(i, delay, XpForThisNumber));
		}
	}

	private IEnumerator FlyXps(int i, float delay, int XpCount)
	{
		yield return new WaitForSeconds(delay);

		float offsetX = Random.Range(0,0);
		float offsetY = Random.Range(0,0);
		// The integer Range returns -45 to 44 degrees; with AngleSwing off, sprites stay upright.
		float randZ = Random.Range(-45, 45);
		if (AngleSwing == false)
			randZ = 0.0f;
		Vector3 targetPos = XpTransportSourcePosition.position + new Vector3(offsetX, offsetY, 0.0f) + TransportPositionOffset;
		// Stepping z by index places each clone at its own depth.
		if (ZElementPositionStep != 0.0f)
			targetPos.z += i * ZElementPositionStep;

		var Clone = GameObject.Instantiate(FlyingXpsPrefab, targetPos, Quaternion.Euler(new Vector3(0, 0, randZ))) as GameObject;
		Clone.transform.SetParent(XpTransportTargetPosition);
		var CurrencyTransportHandler = Clone.GetComponent<ResourceFlyToTargetInMenuHandler>();

		CurrencyTransportHandler.SetCurrencyFlyTarget(XpTransportTargetPosition.gameObject);
		CurrencyTransportHandler.SetNumberOfTransportedResource(XpCount);
		CurrencyTransportHandler.SetTransportPositionOffset(TransportPositionOffset);
		// Each clone reports its arrival through XpReachTarget, which forwards the share to the
		// top bar.
		CurrencyTransportHandler.OnTrasportCompleteAction += XpReachTarget;
		CurrencyTransportHandler.Animate();
	}

	public void AnimateXp(int Amount, int PlayerLevel, int PlayerXP)
	{
		TopBar.AddDelayedXpAmount(Amount, PlayerLevel, PlayerXP);
		AnimateXps(Amount);
	}

	public void XpReachTarget(int XpAmountTransported)
	{
		TopBar.AddFlyingXp(XpAmountTransported);
	}

}
