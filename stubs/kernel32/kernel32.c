/* Stand-in for the two INI functions of the Windows host's kernel32 that Ini.IniFile imports,
   so that the editor opens and saves levels under Mono on Linux. Built into libkernel32.so beside
   the exe; the INI work is handed on to GLib's GKeyFile. Strings are UTF-8. */
#include <string.h>
#include <glib.h>

/* Sets key in section (adding either) and saves the file, keeping its other entries. */
long WritePrivateProfileString(const char *section, const char *key, const char *val, const char *filePath)
{
	GKeyFile *file = g_key_file_new();
	gboolean saved;

	if (g_file_test(filePath, G_FILE_TEST_EXISTS) &&
	    !g_key_file_load_from_file(file, filePath, G_KEY_FILE_KEEP_COMMENTS, NULL)) {
		g_key_file_free(file);
		return 0;
	}
	g_key_file_set_value(file, section, key, val);
	saved = g_key_file_save_to_file(file, filePath, NULL);
	g_key_file_free(file);
	return saved;
}

/* Copies the key's value, or def where the file, the section or the key is missing,
   into retVal cut to size - 1 chars, and returns its length. */
int GetPrivateProfileString(const char *section, const char *key, const char *def,
	char *retVal, int size, const char *filePath)
{
	GKeyFile *file = g_key_file_new();
	gchar *value = NULL;

	if (g_key_file_load_from_file(file, filePath, G_KEY_FILE_NONE, NULL))
		value = g_key_file_get_value(file, section, key, NULL);
	g_strlcpy(retVal, value ? value : def, size);
	g_free(value);
	g_key_file_free(file);
	return strlen(retVal);
}
