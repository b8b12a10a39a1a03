// Interface definition that PetStore must implement

namespace WelreRel {
/// <summary>
/// Callers go through this interface so COM+ can apply role checks per method.
/// </summary>
public interface IPetStore
{
  void PetAnimal();
	void BuyAnimal();
  void FeedAnimal();
  void GiveAwayMoney();
}

}
