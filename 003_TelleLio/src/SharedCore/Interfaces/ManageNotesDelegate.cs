/*
 * Callbacks for adding, removing and updating a user note.
 */
using SharedCore.Domain;

namespace SharedCore.Interfaces;

public interface ManageNotesDelegate
{
	void AddNote(APPUserNote pItem);
	void RemoveNote(APPUserNote pItem);
	void UpdateNote(APPUserNote pItem);
}
