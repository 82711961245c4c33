using System.Data.Common;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace Dorsavo.Controls
{
	partial class AttachControl
	{
	}
}
