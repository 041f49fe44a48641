#!/bin/sh
# Stand-in for msedge.exe and chrome.exe, browsers this machine lacks: installed under either
# name, it prints that name, then each argument it was started with, one a line.
basename "$0"
printf '%s\n' "$@"
