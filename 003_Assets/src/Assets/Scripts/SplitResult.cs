/*
 * Serializable split: its name, distance and per-user results.
 */
using System;

[Serializable]
public class SplitResult {
	public string name;
	public double distance;
	public UserSplitResult[] results;
}
