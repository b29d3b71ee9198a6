/*
 * Declares an empty Downloader class with only a parameterless constructor.
 */
using UnityEngine;

public class Downloader {
    public Downloader() {
    }
}
