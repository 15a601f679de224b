using UnityEngine;
using UnityEngine.UI;

//Setting version number of the game
public class VersionUIHandler : MonoBehaviour {
	
	void Start () {
	Text label = GetComponent<Text>();
	// Produces "<version> r.<revision>", for example "1.2 r.345".
	label.text = string.Format("{0} r.{1}", Application.version, SVNRevision.GetRevision());
	}
}
