/*
 * Passes 2D trigger enter and exit events from this tile to its parent object through SendMessage.
 * Only colliders on the Config.LAYER_ENEMY layer whose tag differs from the parent's tag are
 * passed on, and nothing is sent while no parent is set.
 */
using UnityEngine;

public class Tile : MonoBehaviour
{
    [SerializeField]
    private GameObject parent;

    public GameObject Parent {
        get { return parent; }   
        set { parent = value; }   
    }
    
    void OnTriggerEnter2D(Collider2D collider2D) {
        if (parent != null && collider2D.tag != parent.tag && collider2D.gameObject.layer == Config.LAYER_ENEMY) {
            parent.SendMessage("OnEnemyTriggerEnter2D", collider2D);
        }
    }
    
    void OnTriggerExit2D(Collider2D collider2D) {
        if (parent != null && collider2D.tag != parent.tag && collider2D.gameObject.layer == Config.LAYER_ENEMY) {
            parent.SendMessage("OnEnemyTriggerExit2D", collider2D);
        }
    }
}
