// Stand-in of Android's android.database (stubs/Android): the cursor interface ContentResolver.Query answers with.
namespace Android.Database
{
	public interface ICursor : Android.Runtime.IJavaObject
	{
		int Count { get; }
		bool MoveToFirst();
		bool MoveToNext();
		int GetColumnIndex(string columnName);
		string GetString(int columnIndex);
		long GetLong(int columnIndex);
		void Close();
	}
}
