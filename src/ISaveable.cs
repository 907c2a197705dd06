/// <summary>
/// A system whose data goes in the save game. SystemMain calls Sync on every registered saveable,
/// and SaveHelper.GetLoading tells a load from a save.
/// </summary>
public interface ISaveable
{
	void Sync(SaveHelper save);
}
