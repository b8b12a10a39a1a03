using System.Windows.Forms;
using System.Runtime.CompilerServices;
using System.EnterpriseServices;

namespace WelreRel {
// Make this class a COM+ component
[ComponentAccessControl( true )]
public class PetStore : ServicedComponent, IPetStore
{
    // Each method can define which Windows users can call it
	[ SecurityRole( "Customers" ) ]
	public void PetAnimal() {
        _msg( "PetAnimal was called" );
	}

	/// <summary>
	/// Role checks apply only when access control is enabled, as the class attribute does; callers
	/// outside the role are refused before the body runs.
	/// </summary>
	[ SecurityRole( "Customers" ) ]
	public void BuyAnimal() {
        _msg( "BuyAnimal was called" );
	}

	[ SecurityRole( "Staff" ) ]
	public void FeedAnimal() {
        _msg( "FeedAnimal was called" );
	}

	[ SecurityRole( "Owners" ) ]
	public void GiveAwayMoney() {
        _msg( "GiveAwayMoney was called" );
	}

    // Helper function to display which caller called which method
    private void _msg( string s ) {
        // ServiceNotification lets the box appear on the interactive desktop even when the
        // component runs in a server process with no user session, so the call is still visible.
        MessageBox.Show( s, "PetStore",
            MessageBoxButtons.OK, MessageBoxIcon.Information,
            MessageBoxDefaultButton.Button1,
			MessageBoxOptions.ServiceNotification );
    }
}

}
