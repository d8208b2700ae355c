using System.IO;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// 설정, 로그, 랭크, ATS 파일의 AES-256(CBC, PKCS7) 암호화/복호화. 텍스트는 UTF-8.
/// </summary>
public class LibAES256 : Singleton<LibAES256>
{
    public const string AES256_KEY = "FentaDorArcadeCabinetConfigKey32"; // 32 바이트
    public const string AES256_IV = "FentaDorCfgIV_16";                  // 16 바이트

    // 파일이 없거나 잘못되면 예외를 그대로 넘긴다 (호출하는 쪽에서 처리)
    public string Read(string path)
    {
        return ReadText(File.ReadAllBytes(path));
    }

    public void Write(string path, string text)
    {
        File.WriteAllBytes(path, getEncryptBytes(text));
    }

    public string ReadText(byte[] bytes)
    {
        using (Aes aes = CreateAes())
        {
            return Encoding.UTF8.GetString(aes.DecryptCbc(bytes, Encoding.UTF8.GetBytes(AES256_IV), PaddingMode.PKCS7));
        }
    }

    public byte[] getEncryptBytes(string text)
    {
        using (Aes aes = CreateAes())
        {
            return aes.EncryptCbc(Encoding.UTF8.GetBytes(text), Encoding.UTF8.GetBytes(AES256_IV), PaddingMode.PKCS7);
        }
    }

    private static Aes CreateAes()
    {
        Aes aes = Aes.Create();
        aes.Key = Encoding.UTF8.GetBytes(AES256_KEY);
        return aes;
    }
}
