// Undoes what a unit did when it launched something (BltTrap runs it once, when the trap goes off).
public delegate void RollbackDelegate();
