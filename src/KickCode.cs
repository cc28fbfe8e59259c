/// <summary>
/// Three kick codes, numbered from zero in the order listed.
/// </summary>
internal enum KickCode
{
	eDUPLICATE_LOGIN,
	eBLOCK_LOGIN,
	eLOGIN_TIMEOUT
}
