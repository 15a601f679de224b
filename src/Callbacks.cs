using UnityEngine;

// Callbacks of the health and attack handlers: a plain notification (death, attack made), and a hit
// taken with the attacker that made it (null when none is known).
public delegate void SimpleCallback();

public delegate void AttackedCallback(GameObject attacker);
