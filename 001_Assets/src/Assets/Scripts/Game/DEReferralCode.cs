/*
 * Turns positive game state ids into letter-only codes and back. ToReferralCode writes the id in
 * uppercase hex and appends a check character: the decimal digit sum mod 16, as hex. It then maps
 * the digits 0–9 to G–P and groups the result in fours with dashes. For example, 4660 becomes
 * "1234" plus check digit '0' (4+6+6+0 = 16), which maps to "HIJK-G". InverseTransform undoes
 * these steps and rejects malformed input with -1. Promo codes are referral codes for random ids
 * with a trailing 'X'.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

public class DEReferralCode
{
    public const string NO_REFERRAL_CODE_USED = "* No referral code used *";
    public DEReferralCode()
    {
    }
    
    public static int InverseTransform(string referralCode)
    {
        if (string.IsNullOrEmpty(referralCode))
        {
            DEDebug.LogError("Invalid referral code.");
            return -1;
        }
        
        // Uppercasing and stripping dashes and spaces make "hijk-g" and "HIJK G" decode the same
        // as "HIJK-G".
        referralCode = referralCode.ToUpper();
        
        referralCode = referralCode.Replace("-", string.Empty);
        referralCode = referralCode.Replace(" ", string.Empty);

        // After stripping, 2 to 10 characters are accepted, which is up to 9 hex digits plus the
        // check character.
        if (referralCode.Length <= 1 || referralCode.Length >= 11)
        {
            DEDebug.LogError("Referral code too large - would cause overflow");
            return -1;
        }

        char[] validChars = new char[] { 'A', 'B', 'C', 'D', 'E', 'F', 'G', 'H', 'I', 'J', 'K', 'L', 'M', 'N', 'O', 'P', 'Q', 'R'};
        
        for (int i = 0; i < referralCode.Length; i++) 
        {
            char c = referralCode[i];
            
            bool isValid = false;
            
            for (int k = 0; k < validChars.Length; k++) 
            {
                if (validChars[k] == c) 
                {
                    isValid = true;
                    break;
                }
            }

            if (!isValid)
            {
                DEDebug.LogError("Invalid char in code: " + c);
                
                return -1;
            }
        }

        List<char> chars = new List<char>();
        
        for (int i = 0; i < referralCode.Length; i++) 
        {
            char c = referralCode[i];

            // Letters above 'F' become digits: 'G' (71) maps to '0' (48) and 'P' to '9'. 'Q' and
            // 'R' pass the first check but map to ':' and ';', so they fail the hex check below or
            // the check-character comparison.
            if (c > 'F')
            {
                c = (char)(c - 71);
                
                c = (char)(48 + c);
            }
            
            chars.Add(c);
        }

        referralCode = new string(chars.ToArray());
        
        char verificationDigit = referralCode[referralCode.Length - 1];
        referralCode = referralCode.Substring(0, referralCode.Length - 1);

        for (int i = 0; i < referralCode.Length; i++)
        {
            char c = referralCode[i];
            
            if (('0' <= c && c <= '9') || ('A' <= c && c <= 'F'))
            {
                continue;
            }
            else
            {
                return -1;
            }
        }
        
        int id = -1;

        // Ids that do not fit in an int fail to parse. Eight hex digits with the high bit set
        // parse as a negative number, which the id < 1000 check then rejects.
        if (!int.TryParse(referralCode, NumberStyles.AllowHexSpecifier, null, out id))
        {
            DEDebug.LogError ("Unable to parse gamestate from hex string: " + referralCode);
            return -1;
        }

        if (id < 1000)
        {
            return -1;
        }

        // The check character is recomputed from the decoded id, so a single mistyped character
        // usually changes the sum and is rejected.
        if (CalcVerificationDigit(id) != verificationDigit)
        {
            DEDebug.LogError("Invalid verification digit");
            return -1;
        }
                
        return id;
    }
    
    public static string ToReferralCode(int gameStateId)
    {
        string str = gameStateId.ToString ("X");
        
        char verificationDigit = CalcVerificationDigit(gameStateId);
        
        str += verificationDigit;

        List<char> chars = new List<char>();
        
        for (int i = 0; i < str.Length; i++) 
        {
            char c = str[i];
            
            if ('0' <= c && c <= '9')
            {
                // Shifts '0'–'9' onto 'G'–'P', so the hex output uses only the letters A–P.
                c = (char)(c - 48);
                
                c = (char)(71 + c);
            }
            
            chars.Add(c);
        }
        
        str = new string(chars.ToArray());

        return FormatReferralOrPromoCode(str);
    }
    
    public static string FormatReferralOrPromoCode(string s)
    {
        if (null == s)
        {
            return null;
        }
        
        s = s.Replace("-", string.Empty);
        s = s.Replace(" ", string.Empty);
        s = s.ToUpper();
        
        List<char> chars = new List<char>();

        for (int i = 0; i < s.Length; i++)
        {
            char c = s[i];

            // A dash goes in before every fourth character: "ABCDEFGHI" becomes "ABCD-EFGH-I".
            if (i != 0 && i % 4 == 0 && i < s.Length)
            {
                chars.Add('-');
            }
            
            chars.Add (c);
        }
        
        s = new string(chars.ToArray());

        return s;
    }
    
    /// <summary>
    /// Sums the decimal digits of the id. For example, 4660 gives 16, and 16 % 16 = 0 gives '0'. An
    /// id of 0 or less also gives '0'.
    /// </summary>
    static char CalcVerificationDigit(int gameStateId)
    {
        int digitSum = 0;
        for (; gameStateId > 0; gameStateId /= 10)
        {
            digitSum += gameStateId % 10;
        }
        
        char verificationDigit = (digitSum % 16).ToString("X")[0];
        
        return verificationDigit;
    }

    public static string CreateRandomPromoCode()
    {
        // Ids in this range are 7 hex digits, so each promo code is 7 letters plus check character
        // plus 'X', formatted as "XXXX-XXXX-X".
        int id = DE.random.Next(100000000, 200000000);
        
        // ToReferralCode's dashes are stripped and regrouped so the appended 'X' lands in the
        // grouping.
        string str = ToReferralCode(id) + "X";

        return FormatReferralOrPromoCode (str);
    }
    
    public static bool IsValidPromoCode(string s)
    {
        if (string.IsNullOrEmpty (s))
        {
            return false;
        }
        
        s = s.ToUpper();
        
        // The last character must be the 'X' itself; the dashes are only removed later, inside
        // InverseTransform.
        if (s[s.Length -1] != 'X')
        {
            return false;
        }
        
        s = s.Substring(0, s.Length -1);
        
        int id = InverseTransform(s);
        
        return id > 0;
    }
    
    public static bool IsValidReferralCode(string s)
    {
        // InverseTransform returns either -1 or an id of at least 1000, so any positive result
        // means the code is valid.
        return InverseTransform (s) > 0;
    }
}
