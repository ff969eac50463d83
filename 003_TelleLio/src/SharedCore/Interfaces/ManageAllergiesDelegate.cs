/*
 * Callbacks for adding and removing a user allergy item.
 */
using SharedCore.Domain;

namespace SharedCore.Interfaces;

public interface ManageAllergiesDelegate
{
	void AddAllergy(APPUserAllergy pItem);
	void RemoveAllergy(APPUserAllergy pItem);
}
