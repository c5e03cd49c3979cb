// Stand-in for the engine's UnityEngine.UI.Text: a component that keeps the text set on it and draws nothing.
namespace UnityEngine.UI
{
	public class Text : MonoBehaviour
	{
		[SerializeField]
		protected string m_Text = string.Empty;

		public virtual string text
		{
			get { return m_Text; }
			set { m_Text = value ?? string.Empty; }
		}
	}
}
