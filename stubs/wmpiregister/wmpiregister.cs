// Stand-in for the launcher's registration tool wmpiregister.exe, a sign-in tool that is not
// rebuilt here. It asks for nothing: it only stores an empty smpdPassword value under the key that
// wmpiconfig checks in the current user's registry, and exits 0.
using Microsoft.Win32;

class wmpiregister
{
	static int Main()
	{
		RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\Intel\\MPI");
		key.SetValue("smpdPassword", "");
		key.Close();
		return 0;
	}
}
