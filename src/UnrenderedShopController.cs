/*
 * On Start, gives each of three shop items a random code and also stores the codes in static
 * fields, which any later instance overwrites.
 */
using UnityEngine;

public class UnrenderedShopController : MonoBehaviour
{
    [Header("References")]
    public ShopItemController itemA;
    public ShopItemController itemB;
    public ShopItemController itemC;

    [Header("Codes")]
    public static string codeA, codeB, codeC;

    private void Start()
    {
        Init();
    }

    private void Init()
    {
        // Unlock codes to allow certain features now
        SetCode();
    }

    private void SetCode()
    {
        // Int Random.Range excludes the maximum, so each code is built from a digit 1 to 9, turned
        // into UTF-8 text bytes and then into Base64.
        codeA = itemA.itemInfo = Encode(Random.Range(1, 10));
        codeB = itemB.itemInfo = Encode(Random.Range(1, 10));
        codeC = itemC.itemInfo = Encode(Random.Range(1, 10));
    }

    private string Encode(int n)
    {
        // UTF8 Encoding
        byte[] bytes = System.Text.Encoding.UTF8.GetBytes(n.ToString());

        // Return revealed code
        return (System.Convert.ToBase64String(bytes));
    }
}
