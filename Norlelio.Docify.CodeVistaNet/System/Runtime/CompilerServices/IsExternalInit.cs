namespace System.Runtime.CompilerServices;

// This class needs to exist for the init keyword to work in records
public class IsExternalInit
{
}
