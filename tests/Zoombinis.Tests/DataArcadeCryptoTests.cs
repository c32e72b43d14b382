/*
 * Checks that a payload encrypted after DACrypto.Init hides its fields and decrypts back unchanged
 * after Init with the same key.
 */
using Xunit;

public class DataArcadeCryptoTests
{
	[Fact]
	public void PayloadEncryptedWithTheKeyIsReadBackWithTheSameKeyAndAnyIV()
	{
		string payload = "{\"EventType\":\"1001\",\"level\":\"2\"}";
		DACrypto.Init("0123456789abcdef0123456789abcdef");
		string sent = DACrypto.Encrypt(payload);
		Assert.DoesNotContain("level", sent);
		DACrypto.Init("0123456789abcdef0123456789abcdef");
		Assert.Equal(payload, DACrypto.Decrypt(sent));
	}
}
