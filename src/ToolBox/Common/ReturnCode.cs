/// <summary>
/// Result of the toolbox's operations. NoError is the same value as OK.
/// </summary>
public enum ReturnCode
{
	OK = 0,
	NoError = OK,
	ERROR,
	BAD_ARGUMENTS,
	BUSY,
	NOT_READY,
	NOT_SUPPORTED,
	SESSION_ERROR,
	USER_CANCELLED,
	SECTION_NOT_FOUND,
	KEY_NOT_FOUND
}
