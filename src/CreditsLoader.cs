/*
 * Fills a scrolling credits list on Start from a JSON text asset named "credits" under Resources.
 * Each tier adds a header followed by one row per user name. Styling is chosen by matching the
 * tier name exactly, so a tier with any other name keeps the prefab defaults.
 */
using UnityEngine;
using TMPro;

/// <summary>
/// JsonUtility maps JSON keys to fields by name, so "tiers", "name" and "users" must match the keys
/// in the asset.
/// </summary>
[System.Serializable]
public class CreditsData
{
    public Tier[] tiers;
}

[System.Serializable]
public class Tier
{
    public string name;
    public string[] users;
}

public class CreditsLoader : MonoBehaviour
{
    public Transform contentParent; // Scroll Content
    public GameObject headerPrefab; // Header prefab
    public GameObject namePrefab;   // Name prefab

    void Start()
    {
        LoadCredits();
    }

    void LoadCredits()
    {
        TextAsset jsonFile = Resources.Load<TextAsset>("credits");
        CreditsData data = JsonUtility.FromJson<CreditsData>(jsonFile.text);

        foreach (var tier in data.tiers)
        {
            CreateHeader(tier.name);
            foreach (var userName in tier.users)
            {
                CreateName(userName, tier.name);
            }
        }
    }

    void CreateHeader(string tierName)
    {
        GameObject newHeader = Instantiate(headerPrefab, contentParent);
        TMP_Text headerText = newHeader.GetComponent<TMP_Text>();
        // Only the displayed text is upper-cased, and the switch below still matches the tier name
        // as written in the JSON.
        headerText.text = tierName.ToUpper();

        // Adjust font sizes per tier
        switch (tierName)
        {
            case "King of all Bulls":
                headerText.fontSize = 44;
                headerText.color = new Color(0.71f, 0.52f, 0.05f); // Gold
                break;
            case "Master Bull":
                headerText.fontSize = 32;
                headerText.color = Color.gray;
                break;
            case "Special Thanks":
                headerText.fontSize = 36;
                headerText.color = Color.white;
                break;
        }
    }

    void CreateName(string userName, string tierName)
    {
        GameObject newName = Instantiate(namePrefab, contentParent);
        TMP_Text nameText = newName.GetComponent<TMP_Text>();
        RectTransform nameRect = newName.GetComponent<RectTransform>();

        nameText.text = userName;

        // paddingTop stays 0 for a tier name not listed below.
        float paddingTop = 0;

        switch (tierName)
        {
            case "King of all Bulls":
                nameText.fontSize = 36;
                paddingTop = 13 * 2;
                break;
            case "Master Bull":
                nameText.fontSize = 24;
                paddingTop = 7;
                break;
            case "Special Thanks":
                nameText.fontSize = 28;
                paddingTop = 13;
                break;
        }

        // Add padding to the size
        Vector2 size = nameRect.sizeDelta;
        // The padding is added to the prefab's existing height, so a top-tier row grows by 26
        // units and a row in an unlisted tier keeps its height.
        size.y += paddingTop;
        nameRect.sizeDelta = size;
    }
}
