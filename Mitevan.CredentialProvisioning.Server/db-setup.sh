#!/usr/bin/env bash
# Installs (Debian package), starts and prepares the PostgreSQL server of the credential provisioning
# server: a login role "credprov" (password "credprov", may create databases) reached on 127.0.0.1:5432.
# Run as root. The server creates its database (appsettings.json: ConnectionStrings:CredentialProvisioning).
set -euo pipefail
if ! command -v pg_ctlcluster >/dev/null; then
  export DEBIAN_FRONTEND=noninteractive
  apt-get install -y --no-install-recommends postgresql
fi
version=$(ls /usr/lib/postgresql | sort -n | tail -1)
if ! pg_lsclusters -h | grep -q "^$version main"; then
  pg_createcluster "$version" main
fi
pg_ctlcluster "$version" main start 2>/dev/null || true
for i in $(seq 1 30); do
  su postgres -c "pg_isready -q -h 127.0.0.1 -p 5432" && break
  sleep 1
done
su postgres -c "psql -q" <<'SQL'
DO $$ BEGIN
  IF NOT EXISTS (SELECT FROM pg_roles WHERE rolname = 'credprov') THEN
    CREATE ROLE credprov LOGIN CREATEDB PASSWORD 'credprov';
  END IF;
END $$;
SQL
