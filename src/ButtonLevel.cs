/*
 * Handles a click on a quest level button by asking the nearest parent QuestLevelView to open a
 * modal with the user's and required food, passing itself along; nothing happens while Enable is
 * false.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ButtonLevel : MonoBehaviour, IPointerClickHandler
{
    public int Level { get; set; }

    public int UnitId { get; set; }

    public int RequireFood { get; set; }

    public int UserFood { get; set; }

    public bool isAdventQuest;

    public bool Enable = true;

    public void OnPointerClick(PointerEventData data)
    {
        if(!Enable) return;

		QuestLevelView view = base.gameObject.GetComponentInParent<QuestLevelView>();
        view.OpenModal(UserFood, RequireFood, this);
    }

    public void GoToPartyOrganization()
    {
        // Replaces the current view with party organization, passing the level then the unit id.
        ViewLoader.Instance.CleanLoad("PartyOrganizationView", new object[] { Level, UnitId });
    }
}
