#!/usr/bin/env bash
# Lays out the stand-in macOS install of ObleZo on this machine, so the programs' fixed Mac paths
# resolve, and puts stubs/bin first on PATH. The updater runs /usr/bin/open by its absolute path:
# the open stand-in is put there when the machine has none.
#   /Applications/ObleZo/Application/ObleZo.app/Contents/Info.plist   (CFBundleShortVersionString)
#   /Applications/ObleZo/Application/ObleZo.app/Contents/MacOS/ObleZo  (main app stand-in)
#   /Applications/ObleZo/.Components/Services/CoreServices/ObleZoService (core service stand-in)
#   /Applications/ObleZo/.Components/Services/HealthListener/ObleZoHealthListener (the main app
#     stand-in, which records the name it was started under)
#   /Library/LaunchAgents/com.vallania.monitorService.plist (the monitor service's launch agent,
#     label com.vallania.ms; the launchctl stand-in only keeps its state, so no program is laid out)
#   /Library/Preferences (every Mac has it and /Library/LaunchAgents)
#   /Applications/ObleZo/.Components/Manager/ObleZo Manager.app/Contents/MacOS/  (the built
#     "ObleZo Manager", executable "ObleZo Manager")
# Usage: source stubs/setup-mac-layout.sh [VERSION]   (default 1.0.0; sourcing keeps the PATH)
#   or:  bash stubs/setup-mac-layout.sh [VERSION] and use the PATH line it prints.
# The Manager is taken from MANAGER_BUILD_DIR, default the Debug build output of ObleZo.UninstallerUI.
stubs="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
version="${1:-1.0.0}"
manager_build="${MANAGER_BUILD_DIR:-$stubs/../ObleZo.UninstallerUI/bin/Debug/net10.0}"
root=/Applications/ObleZo

app="$root/Application/ObleZo.app/Contents"
mkdir -p "$app/MacOS"
cp "$stubs/bin/ObleZo" "$app/MacOS/ObleZo"
cat > "$app/Info.plist" <<PLIST
<?xml version="1.0" encoding="UTF-8"?>
<!DOCTYPE plist PUBLIC "-//Apple//DTD PLIST 1.0//EN" "http://www.apple.com/DTDs/PropertyList-1.0.dtd">
<plist version="1.0">
<dict>
	<key>CFBundleExecutable</key>
	<string>ObleZo</string>
	<key>CFBundleShortVersionString</key>
	<string>$version</string>
</dict>
</plist>
PLIST

mkdir -p "$root/.Components/Services/CoreServices"
cp "$stubs/bin/ObleZoService" "$root/.Components/Services/CoreServices/ObleZoService"
mkdir -p "$root/.Components/Services/HealthListener"
cp "$stubs/bin/ObleZo" "$root/.Components/Services/HealthListener/ObleZoHealthListener"

mkdir -p /Library/Preferences /Library/LaunchAgents
cat > /Library/LaunchAgents/com.vallania.monitorService.plist <<PLIST
<?xml version="1.0" encoding="UTF-8"?>
<!DOCTYPE plist PUBLIC "-//Apple//DTD PLIST 1.0//EN" "http://www.apple.com/DTDs/PropertyList-1.0.dtd">
<plist version="1.0">
<dict>
	<key>Label</key>
	<string>com.vallania.ms</string>
	<key>ProgramArguments</key>
	<array>
		<string>$root/.Components/Services/MonitorService/ObleZoMonitorService</string>
	</array>
</dict>
</plist>
PLIST

manager="$root/.Components/Manager/ObleZo Manager.app/Contents/MacOS"
if [[ -x "$manager_build/ObleZo Manager" ]]; then
  mkdir -p "$manager"
  cp -a "$manager_build/." "$manager/"
else
  echo "no built ObleZo Manager in $manager_build: run dotnet build ObleZo.UninstallerUI/ObleZo.UninstallerUI.csproj" >&2
fi

[[ -e /usr/bin/open ]] || install -m 755 "$stubs/bin/open" /usr/bin/open

export PATH="$stubs/bin:$PATH"
echo "export PATH=\"$stubs/bin:\$PATH\""
