/*
 * Copies OriginalImage's texture into CopiedImage once at Start; later texture changes are not
 * followed.
 */
using UnityEngine;
using UnityEngine.UI;

public class CopyImageFrom : MonoBehaviour {

    public RawImage OriginalImage;
    public RawImage CopiedImage;


    void Start()
    {
        CopiedImage.texture = OriginalImage.texture;
    }

    void Update()
    {
    }
}
