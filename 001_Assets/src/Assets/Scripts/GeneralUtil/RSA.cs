/*
 * Generates RSA key pairs and stores keys as base64 strings in DEObjectData: "A" holds the modulus
 * and "B" the exponent, and private data adds the other parameters. The stored data can be turned
 * back into RSAParameters. Whole DEObjectData payloads are encrypted in 55-byte blocks, each block
 * stored under its index. A new RSACryptoServiceProvider is made for every encrypt or decrypt
 * call. Encryption passes false, so it uses PKCS#1 v1.5 padding rather than OAEP.
 */
using System.Collections.Generic;
using System.Security.Cryptography;

public static class RSAParametersExtentions {
    /// <summary>
    /// Both null counts as equal. If only one is null, or the lengths or any byte differ, the
    /// method logs an error and returns false.
    /// </summary>
    public static bool CompareArrays(byte[] a, byte[] b) {
		if(a == null && b != null || a != null && b == null) {
			DEDebug.LogError( "(a == null && b != null) || (a != null && b == null)" );
            return false;
		}
		if(a == null && b == null) {
			return true;
		}
        if (a.Length != b.Length) 
		{
			DEDebug.LogError( "Lengths differ!" );
            return false;
		}
		
        for (int i = 0; i < a.Length; i++) {
            if (a[i] != b[i]) {
				DEDebug.LogError( "Elements are different: " + i );
                return false;
			}
		}
        return true;        
    }
    
    /// <summary>
    /// The checks stop at the first differing field, so only that field's error is logged.
    /// </summary>
    public static bool CompareTo(this RSAParameters a, RSAParameters b) {
		return RSAParametersExtentions.CompareArrays(a.D, b.D) &&
			RSAParametersExtentions.CompareArrays(a.DP, b.DP) && 
			RSAParametersExtentions.CompareArrays(a.DQ, b.DQ) &&
			RSAParametersExtentions.CompareArrays(a.Exponent, b.Exponent) && 
			RSAParametersExtentions.CompareArrays(a.InverseQ, b.InverseQ) &&
			RSAParametersExtentions.CompareArrays(a.Modulus, b.Modulus) && 
			RSAParametersExtentions.CompareArrays(a.P, b.P) &&
			RSAParametersExtentions.CompareArrays(a.Q, b.Q);
    }
}

public class RSA {
    public static void GenerateKeyPair(int bitLength, out DEObjectData publicKey, out RSAParameters privateKey) {
        RSACryptoServiceProvider myRSA = new RSACryptoServiceProvider(bitLength);
        privateKey = myRSA.ExportParameters(true);
        // The public data is taken from the full private data, which copies only "A" and "B".
        publicKey = RSA.CreatePublicKeyData( RSA.CreatePrivateKeyData( privateKey ) );
    }

	public static DEObjectData CreatePublicKeyData( RSAParameters p ) {
		DEObjectData t = new DEObjectData();
		t.SetString( "A", ToBase64( p.Modulus ) );
		t.SetString( "B", ToBase64( p.Exponent ) );
		return t;
	}
	
	public static bool PublicKeyLooksValid( DEObjectData data ) {
		// This checks only that "A" and "B" are present and non-empty, not that they decode to a
		// usable key.
		return data != null && data.GetString( "A" ) != null && data.GetString( "A" ).Length > 0 && data.GetString( "B" ) != null && data.GetString( "B" ).Length > 0;
	}

	public static DEObjectData CreatePublicKeyData( DEObjectData privateKeyData ) {
		if( privateKeyData == null ) {
			DEDebug.LogError( "Invalid privateKeyData" );
			return null;
		}
		DEObjectData t = new DEObjectData();
		t.SetString( "A", privateKeyData.GetString( "A" ) );
		t.SetString( "B", privateKeyData.GetString( "B" ) );

		// Returns null rather than partial data when either field is missing or empty.
		if( t.GetString( "A" ) == null || t.GetString( "A" ).Length == 0 || t.GetString( "B" ) == null || t.GetString( "B" ).Length == 0 ) {
			DEDebug.LogError( "Unable to create public key data" );
			return null;
		}
		return t;
	}

	public static DEObjectData CreatePrivateKeyData( RSAParameters p ) {
		// The private data keeps "A" and "B" and also stores the modulus and exponent a second
		// time under their full names.
		DEObjectData t = CreatePublicKeyData( p );
		t.SetString( "D", ToBase64( p.D ) );
		t.SetString( "DP", ToBase64( p.DP ) );
		t.SetString( "InverseQ", ToBase64( p.InverseQ ) );
		t.SetString( "P", ToBase64( p.P ) );
		t.SetString( "Q", ToBase64( p.Q ) );

		t.SetString( "DQ", ToBase64( p.DQ ) );
		t.SetString( "Modulus", ToBase64( p.Modulus ) );
		t.SetString( "Exponent", ToBase64( p.Exponent ) );
		return t;
	}

    private static string ToBase64(byte[] data) {
        if (data == null) {
            return null;
        }
        
        return System.Convert.ToBase64String(data,0,data.Length);
    }
    
    private static byte[] FromBase64(string data) {
        // An empty string is treated like null, so a missing or empty field becomes a null array.
        if (data == null || data.Length == 0) {
            return null;
        }
        
        return System.Convert.FromBase64String(data);
    }
    
    public static RSAParameters Restore(DEObjectData data) {
        if (data == null) {
            DEDebug.LogErrorWithStackTrace( "data is null" );
            return new RSAParameters();
        }
        
        RSAParameters t = new RSAParameters();
        t.D = RSA.FromBase64(data.GetString("D"));
        t.DP = RSA.FromBase64(data.GetString("DP"));
        
        t.InverseQ = RSA.FromBase64(data.GetString("InverseQ"));
        t.P = RSA.FromBase64(data.GetString("P"));
        t.Q = RSA.FromBase64(data.GetString("Q"));
        
        // "A" and "B" give the modulus and exponent first. The full-name keys below override them
        // when present, so both the public and the private layouts restore.
        t.Modulus = RSA.FromBase64(data.GetString("A"));
        t.Exponent = RSA.FromBase64(data.GetString("B"));
        
        if (data.ContainsKey("DQ")) {
            t.DQ = RSA.FromBase64(data.GetString("DQ"));
        }
        
        if (data.ContainsKey("Modulus")) {
            t.Modulus = RSA.FromBase64(data.GetString("Modulus"));
        }
        
        if (data.ContainsKey("Exponent")) {
            t.Exponent = RSA.FromBase64(data.GetString("Exponent"));
        }
        
        return t;
    }
    
    public static byte[] Encrypt(byte[] DataToEncrypt, DEObjectData publicKey) {
        RSACryptoServiceProvider rsaProvider = new RSACryptoServiceProvider();
        RSAParameters rsaParameters = Restore(publicKey);
        rsaProvider.ImportParameters(rsaParameters);
        byte[] cipherBytes = rsaProvider.Encrypt(DataToEncrypt, false);
        return cipherBytes;  
    }
    
    public static byte[] Decrypt(byte[] data, RSAParameters privateKey) {
		RSACryptoServiceProvider rsaProvider = new RSACryptoServiceProvider();
		rsaProvider.ImportParameters(privateKey);
		return rsaProvider.Decrypt( data, false );
	}
    
    public static string EncryptString(string message, DEObjectData publicKey) {
        if (message == null || publicKey == null) {
            return null;
        }
        
        System.Text.UnicodeEncoding encoding = new System.Text.UnicodeEncoding();
        byte[] dataToEncrypt = encoding.GetBytes(message);
        dataToEncrypt = Encrypt(dataToEncrypt,publicKey);
        return RSA.ToBase64(dataToEncrypt);
    }
    
    /// <summary>
    /// Example: 120 bytes split into block "0" (bytes 0–54), block "1" (55–109) and block "2" (the
    /// last 10 bytes). The loop stops at i=3 because 165 is not less than 120.
    /// </summary>
    const int MAX_BLOCK_SIZE = 55;
	
	// returns a DEObjectData data. This DEObjectData can not be converted back using ToByteArray.
	// it should be used as a transferrable type
    public static DEObjectData EncryptToTransferrableData(DEObjectData data, DEObjectData publicKey, int objectDataVersion ) {
		if( data == null ) {
			DEDebug.LogError( "Invalid data! (1)" );
			return null;
		}
        byte[] dataToEncrypt = data.ToBytes( objectDataVersion );
		if( dataToEncrypt == null || dataToEncrypt.Length == 0 ) {
			DEDebug.LogError( "Invalid data! (2)" );
			return null;
		}
		
		DEObjectData eData = new DEObjectData();
        byte[] blockData = new byte[MAX_BLOCK_SIZE];
        for(int i=0;i*MAX_BLOCK_SIZE<dataToEncrypt.Length;i++) {
            int blockNum = i*MAX_BLOCK_SIZE;
            // Only the last block can be shorter. It gets a new array of exactly the remaining
            // size, so no stale bytes are encrypted.
            if (blockNum+MAX_BLOCK_SIZE>dataToEncrypt.Length) {
                int blockSize = dataToEncrypt.Length-blockNum;
                blockData = new byte[blockSize];
            }
            
            System.Buffer.BlockCopy(dataToEncrypt,blockNum,blockData,0,blockData.Length);
            byte[] encrytpedBlockData = RSA.Encrypt(blockData,publicKey);
            // Block keys are decimal indexes from "0" upward with no gaps. The decrypt loop relies
            // on this to find them.
            eData.SetBytes(i+"",encrytpedBlockData);
        }
        return eData;
    }
	
	// returns null if here is a decryption error or if otherwise the data can not be converted back to a DEObjectData
	// used when exchanging with the server
    public static DEObjectData DecryptFromTransferrableData(DEObjectData data, RSAParameters privateKey) {
        if (data == null) {
			DEDebug.LogError("Invalid data! (1)");
            return null;
        }
        List<byte> completeData = new List<byte>();
        // Reads blocks "0", "1", … until the first missing key, then joins the decrypted bytes in
        // that order.
        for(int i=0;data.ContainsKey(i+"");i++) {
            byte[] encryptedChunk = data.GetBytes(i+"");
            byte[] decryptedBlock = RSA.Decrypt(encryptedChunk,privateKey);
            for(int j=0;j<decryptedBlock.Length;j++) {    
                completeData.Add(decryptedBlock[j]);
            }
        }
        DEObjectData d = DEObjectData.FromBytes(completeData.ToArray());
        return d;
    }
    
    public static void DoTests() {
        DEObjectData publicKey;
        RSAParameters privateKey;
        RSA.GenerateKeyPair(1024,out publicKey,out privateKey);
        
        DEObjectData dataToSend = new DEObjectData();
        dataToSend.SetString("name","Alex");
        DEObjectData encryptedData = RSA.EncryptToTransferrableData(dataToSend,publicKey, -1);
        DEObjectData decryptedData = RSA.DecryptFromTransferrableData(encryptedData,privateKey);
        DEDebug.Log("Decrypted message = " + decryptedData.GetString("name"));
    }
}
