/*
 * Gives Windows virtual-key codes readable names, so key handling can compare against them by
 * name.
 */
using System.Windows.Forms;
using System.Media;

namespace TodayPlugin{
	public enum KEYS{
	//https://msdn.microsoft.com/en-us/library/windows/desktop/dd375731(v=vs.85).aspx
	VK_LEFT=0x25,
	VK_UP=0x26,
	VK_RIGHT=0x27,
    VK_DOWN = 0x28,
	VK_SELECT=0x29,
	VK_PRINT=0x2A,
	VK_EXECUTE=0x2B,
	VK_F23=0x86,
	/// <summary>
	/// Members need not be in numeric order, since only each explicit value matters.
	/// </summary>
	VK_RETURN=0x0d,
	VK_F1=0x70,
	VK_F2=0x71
	};

}
