namespace Alsatix.Monocles {
  public enum ActorState {
    Unset,
    Idle,
    Patrolling,
    Chasing,
    Attacking,
    Firing,
    Fleeing,
    Knockback,
    Dashing,
    Running,
    Frozen,
    Dead,
    Respawning
  }
}
