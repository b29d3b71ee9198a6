// A cache licence of a domain, as handed to the engine's cache authorization. An expiration of 0
// means none is given.
public class UnityCacheInfo
{
	public string Domain;
	public string Key;
	public long Size;
	public int Expiration;
	public int Flags;

	public UnityCacheInfo(string domain, string key, long size) : this(domain, key, size, 0, 0) { }

	public UnityCacheInfo(string domain, string key, long size, int expiration, int flags)
	{
		Domain = domain;
		Key = key;
		Size = size;
		Expiration = expiration;
		Flags = flags;
	}

	public override string ToString()
	{
		return "UnityCacheInfo domain=" + Domain + " size=" + Size + " expiration=" + Expiration;
	}
}
