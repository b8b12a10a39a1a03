/*
 * Command-line client that, given exactly one argument, creates a PetStore through IPetStore and
 * calls the matching method, otherwise printing usage.
 */
using System;

using WelreRel;

// Client side test code for PetStore component
class UnitTest
{
  static void Main( string[] args ) {
    if( 1 != args.Length ) _printUsage();
    else {
      // Now create an instance
      IPetStore ips = new PetStore();
      // Matching is case-sensitive, so "Pet" prints usage instead.
      switch( args[0] ) {
      case "pet": ips.PetAnimal(); break;
      case "buy": ips.BuyAnimal(); break;
      case "feed": ips.FeedAnimal(); break;
      case "give": ips.GiveAwayMoney(); break;
      default: _printUsage(); break;
      }
    }
  }

  static void _printUsage() {
    Console.WriteLine( "Usage: petstore [pet|buy|feed|give]" );
  }
}
