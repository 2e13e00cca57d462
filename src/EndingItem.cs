/*
 * One ending slot in a list. An exclusive ending shown while the exclusive mode is off always gets
 * the locked sprite and a fixed label, whatever its unlock state. Otherwise an unlocked ending
 * shows its own image and name, and a locked one shows the locked sprite with question marks.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EndingItem : MonoBehaviour
{
    [SerializeField]
    TextMeshProUGUI endingName;
    [SerializeField]
    Image endingImage;
    [SerializeField]
    Image endingBGImage;
    [SerializeField]
    GameObject patreonMark;

    [SerializeField]
    private Sprite LockedEndingSprite;

    private EndingDefinition def;

    public void Initialize(EndingDefinition definition, bool unlocked)
    {
        def = definition;

        if (definition.patreonExclusive && !ServerLocator.Instance.PatreonMode)
        {
            endingImage.sprite = LockedEndingSprite;
            patreonMark.SetActive(true);
            endingName.text = "Patreon Exclusive";
            return;
        }
        else
            patreonMark.SetActive(false);

        if (unlocked)
        {
            endingImage.sprite = def.image;
            endingName.text = def.displayName;
        }
        else
        {
            endingImage.sprite = LockedEndingSprite;
            endingName.text = "???";
        }
    }
}
