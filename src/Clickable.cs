/*
 * Defines what the player can do with an interactable object. Every member has a default body, so
 * an implementer overrides only the calls it needs. The list overload passes its first entry to
 * the string overload.
 */
using System.Collections.Generic;
using UnityEngine;

public interface Clickable
{
    public void Interact(ENT_Player p, string s = "") { }
    public void Interact(ENT_Player p, List<string> s) { Interact(p, s[0]); }
    public void Interact(ENT_Player p, ENT_Player.Hand hand) { }
    public void StartInteract(ENT_Player p, string s) { }
    public void StopInteract(ENT_Player p, string s) { }
    public void StopInteract(ENT_Player p, ENT_Player.Hand hand, string s) { }
    public bool CanInteract(ENT_Player p, ENT_Player.Hand hand) { return true; }
    public ObjectTagger GetTagger() { return null; }
    public GameObject GetGameObject() { return null; }
}
