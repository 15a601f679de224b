/*
 * Declares a turret shooter that adds nothing to the ShootingHandler it inherits.
 */
using UnityEngine;

public class TurretShootingHandler : ShootingHandler {
}
