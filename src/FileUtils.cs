/*
 * Declares an empty internal FileUtils class with only a parameterless constructor.
 */
using UnityEngine;

internal class FileUtils {
    public FileUtils() {
    }
}
