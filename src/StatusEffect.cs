/*
 * Tracks one timed status effect: start extends the expiry and keeps the stronger damage rate, and
 * resistance shortens duration and scales the reported dps.
 */
using System;
using UnityEngine;

[Serializable]
public class StatusEffect {
	public StatusEffectIds id;
	public GameObject effectPrefab;
	public DamageType damageType;
	[Range(0, 1), Tooltip("Reduces dps and duration")]
	public float resistance;
	public Vector3 offset;
	public Vector3 scale = new Vector3(1, 1, 1);
	
	float _timestamp;
	float _dps;

	[HideInInspector]
	public GameObject effect;
	[HideInInspector]
	public bool shouldFinish;
	[HideInInspector]
	public float slowdownFactor;

	public bool isActive() {
		return Time.time < _timestamp;
	}

	public void start(float duration, float dps) {
		if (dps > _dps || !isActive()) {
			_dps = dps;
		}
		// E.g. resistance 0.25 turns 4 s into 3 s; a shorter new duration never cuts an existing
		// expiry.
		if (Time.time + duration * (1 - resistance) > _timestamp) {
			_timestamp = Time.time + duration * (1 - resistance);
		}
		shouldFinish = true;
	}

	public void end() {
		slowdownFactor = 0;
		_timestamp = 0;
		_dps = -1;
	}

	public float getTotalDps() {
		return _dps * (1 - resistance);
	}
}
