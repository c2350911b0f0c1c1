/*
 * Abstract base for the UI wrappers. Awake stores the root transform and the relative path, and
 * the subclasses override the lifecycle hooks Enable, Disable, Update and Destroy, which the owner
 * calls. AdvancedGrid finds a UIGrid and the UIScrollView on its parent, and Refresh lays them
 * out.
 */
using UnityEngine;

namespace Engine.CALTENO
{
	public abstract class AdvancedWidget
    {
        protected UnityEngine.Transform m_RootObj  = null;
        protected string m_RelativePath = null;

		public virtual void Awake(UnityEngine.Transform gameObject, string relativePath)
		{        
			m_RootObj = gameObject;
			m_RelativePath = relativePath;
		}
		public virtual void Enable()
		{
		}
		public virtual void Disable()
		{
		}
		public virtual void Update()
		{

		}
		public virtual void Destroy()
		{			
            m_RelativePath = null;
            m_RootObj = null;
		}

        public string RelativePath
        {
            get { return m_RelativePath; }
        }

        /// <summary>
        /// Hashes the relative path, so calling it before Awake or after Destroy throws, because
        /// the path is null then.
        /// </summary>
        public override int GetHashCode()
        {
            return m_RelativePath.GetHashCode();
        }

        public int m_pfnClick = -1;
        public int m_pfnDrag = -1;
    }

    public class AdvancedGrid : AdvancedWidget
    {
        private UIGrid m_Grid = null;	
		private UIScrollView m_ScrollView = null;

        public override void Awake(Transform gameObject, string relativePath)
        {
            base.Awake(gameObject, relativePath);

            // The lookup happens only on the first Awake; a later Awake keeps the components found
            // earlier.
            if ( m_Grid == null )
	        {		
                m_Grid = m_RootObj.GetComponent<UIGrid>();

		        if ( m_RootObj.parent != null )
		        {
			        m_ScrollView = m_RootObj.parent.GetComponent<UIScrollView>();
		        }
	        }			
        }

        public override void Update()
        {
            base.Update();
        }

        public override void Destroy()
        {
            base.Destroy();
        }

        public void Refresh()
        {
            // The grid is repositioned before the scroll view updates, so the scroll view works
            // from the new layout.
            if (m_Grid != null)
            {
                m_Grid.Reposition();
            }

            if (m_ScrollView != null)
            {
                m_ScrollView.UpdatePosition();
            }
        }
    }
}
