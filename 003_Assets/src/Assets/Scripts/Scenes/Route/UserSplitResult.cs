/*
 * Serializable record of one user's result at a split. Country defaults to an empty string when
 * not given.
 */
using System;

[Serializable]
public class UserSplitResult {
	public int userId;
	public string name;
	public string country;
	public double time;
    public int position;

    public UserSplitResult(int userId, string name, double time, int position, string country = "") {
        this.userId = userId;
        this.name = name;
        this.time = time;
        this.position = position;
        this.country = country;
    }
}
