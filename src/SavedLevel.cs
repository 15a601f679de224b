/*
 * Serializable id-value pairs. There is a generic form with public fields only, and fixed forms
 * for EnemyIds and string ids whose constructors set both fields.
 */
using System;

[Serializable]
public class SavedLevel<T>
{
	public T id;
	public int value;
}

[Serializable]
public class SavedLevelEnemyIds
{
	public EnemyIds id;
	public int value;

	public SavedLevelEnemyIds(EnemyIds id, int value)
	{
		this.id = id;
		this.value = value;
	}
}

[Serializable]
public class SavedLevelString
{
    public string id;
    public int value;

    public SavedLevelString(string id, int value)
    {
        this.id = id;
        this.value = value;
    }
}
