/*
 * A build channel with no SDK. Init reports completion at once with an empty string, and login and
 * logout do nothing. The other overrides return fixed file, package and bundle names and
 * signing-key settings for this channel's builds.
 */
namespace GameChannel
{
	public class TestChannel : BaseChannel
	{
		public TestChannel ()
		{
		}
		
		public override void Init ()
		{
			Singleton<ChannelManager>.instance.InitSDKComplete (string.Empty);
		}
		
		public override void Login ()
		{
		}
		
		public override void Logout ()
		{
		}
		
		public override string GetFileName ()
		{
			return "Test";
		}
		
		public override string GetPackageName()
		{
			return "人狼殺2";
		}
		
		public override string GetBundleID ()
		{
			return "com.example.mafia_test";
		}
		
		public override string keystorePath ()
		{
			return "Keystore/testkey.keystore";
		}	
		
		public override string keystorePass ()
		{
			return "<KEYSTORE_PASSWORD>";
		}
		
		public override string keyaliasName ()
		{
			return "testkey";
		}
		
		public override string keyaliasPass ()
		{
			return "<KEY_ALIAS_PASSWORD>";
		}
	}
}
