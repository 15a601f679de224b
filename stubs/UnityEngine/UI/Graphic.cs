// Stand-in for the Unity engine's Graphic and MaskableGraphic: the colour and material of a UI element; no mesh is built.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{

    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] protected Material m_Material;
        [SerializeField] Color m_Color = Color.white;

        public virtual Color color
        {
            get { return m_Color; }
            set { if (m_Color != value) { m_Color = value; SetVerticesDirty(); } }
        }


        public virtual Material material
        {
            get { return m_Material; }
            set { if (m_Material != value) { m_Material = value; SetMaterialDirty(); } }
        }


        public RectTransform rectTransform
        {
            get
            {
                RectTransform rt = transform as RectTransform;
                return rt != null ? rt : GetComponent<RectTransform>();
            }
        }





        public virtual void SetAllDirty() { SetLayoutDirty(); SetVerticesDirty(); SetMaterialDirty(); }
        public virtual void SetLayoutDirty() { }
        public virtual void SetVerticesDirty() { }
        public virtual void SetMaterialDirty() { }



        /// <summary>No mesh is built or drawn here; a subclass may still fill one.</summary>
        protected virtual void OnPopulateMesh(VertexHelper vh) { }

        public virtual void SetNativeSize() { }

        protected override void OnEnable() { base.OnEnable(); SetAllDirty(); }

    }

    public abstract class MaskableGraphic : Graphic { }
}
